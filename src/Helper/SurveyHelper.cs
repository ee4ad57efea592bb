using System;
using System.Configuration;

namespace Jalredex.TicketingSystem.API.Helper
{
    /// <summary>
    /// Survey page links: the page URL from appSettings "SurveyUrl" followed by an encrypted token.
    /// </summary>
    public static class SurveyHelper
    {
        public static string GetSurveyLink()
        {
            return ConfigurationManager.AppSettings["SurveyUrl"] + EncryptionHelper.EncryptString(Guid.NewGuid().ToString());
        }

        /// <summary>
        /// The token decrypts to "{guid}#{ticketNo}", which SurveyRepository.IsValidSurvey reads.
        /// </summary>
        public static string GetSurveyLinkByTicketNo(string ticketNo)
        {
            return ConfigurationManager.AppSettings["SurveyUrl"] + EncryptionHelper.EncryptString(Guid.NewGuid() + "#" + ticketNo);
        }
    }
}
