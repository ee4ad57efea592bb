/*
 * Talks to the Intutive database through one Intutive_Entities context created with the repository
 * and released by Dispose. Add creates a customer through the TTS_uspAddNewCustomer stored
 * procedure and returns its first result row. GetCustomerType and GetPaymentDescription build
 * choice lists from active lookup rows, each with its default entry first and marked selected.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Jalredex.TicketingSystem.API.Models;
using Jalredex.TicketingSystem.API.Helper;
using Jalredex.TicketingSystem.EntityModel;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;




namespace Jalredex.TicketingSystem.API.Repository
{
    public class PushtoIntutiveRepository : IPushtoIntutiveRepository
    {
        /// <summary>
        /// Shared by every method and held for the repository's lifetime.
        /// </summary>
        readonly Intutive_Entities _intutiveDb = new Intutive_Entities();
        public TTS_uspAddNewCustomer_Result Add(PushtoIntutive pushtoIntutive)
        {

            // All seventeen arguments come from three parts of the request, so
            // CustomerInformation, CorporateAddress and ShippingContactInformation must each be
            // non-null or this line throws.
            var newCustomer = _intutiveDb.TTS_uspAddNewCustomer(
                  pushtoIntutive.CustomerInformation.CorporateName,
                  pushtoIntutive.CorporateAddress.Address,
                  pushtoIntutive.CorporateAddress.City,
                  pushtoIntutive.CorporateAddress.State,
                  pushtoIntutive.CorporateAddress.CountryCode,
                  pushtoIntutive.CorporateAddress.Country,
                  pushtoIntutive.CorporateAddress.PostalCode,
                  pushtoIntutive.CustomerInformation.Email,
                  pushtoIntutive.CustomerInformation.Phone,
                  pushtoIntutive.CustomerInformation.Extension,
                  pushtoIntutive.CustomerInformation.Fax,
                  pushtoIntutive.CustomerInformation.DefaultPaymentTerm,
                  pushtoIntutive.CustomerInformation.CustomerType,
                  pushtoIntutive.ShippingContactInformation.FirstName,
                  pushtoIntutive.ShippingContactInformation.LastName,
                  pushtoIntutive.ShippingContactInformation.Email,
                  pushtoIntutive.ShippingContactInformation.Phone);
            _intutiveDb.SaveChanges();
            // Only the first row the procedure returns is used; with no rows the result is null.
            return newCustomer.FirstOrDefault();
        }
        public int SaveChanges()
        {
            return _intutiveDb.SaveChanges();
        }

        public void Dispose(bool disposing)
        {
            _intutiveDb.Dispose();
        }


        public List<CustomerTypeDto> GetCustomerType()
        {
            // The first query picks the active customer type whose value is "ID-1A" and marks it
            // selected, and the second adds all other active types unselected, so the default
            // leads the list; if that row is missing or inactive, nothing is selected. Name is the
            // value with spaces removed, so "Key Account" becomes "KeyAccount".
            List<CustomerTypeDto> list = _intutiveDb.MMTS.Where(i => i.MMTS_Type == "MMT_CN_CustomerType" && i.MMTS_ActiveFlag == true && i.MMTS_Value == "ID-1A").OrderBy(i=>i.MMTS_TypeOrder).ThenBy(i=>i.MMTS_Value).Select(i => new CustomerTypeDto
            {
                Name = i.MMTS_Value.Replace(" ",""),
                Value = i.MMTS_Value,
                Seleted = true
            }).ToList();
            // Ordering by MMTS_TypeOrder, then by value, applies within this group only.
            list.AddRange(_intutiveDb.MMTS.Where(i => i.MMTS_Type == "MMT_CN_CustomerType" && i.MMTS_ActiveFlag == true && i.MMTS_Value != "ID-1A").OrderBy(i => i.MMTS_TypeOrder).ThenBy(i => i.MMTS_Value).Select(i => new CustomerTypeDto
            {
                Name = i.MMTS_Value.Replace(" ", ""),
                Value = i.MMTS_Value,
                Seleted=false
            }).ToList());
            return list;
        }


        public List<PaymentDescriptionDto> GetPaymentDescription()
        {
            // Same pattern for payment terms: the active "Net 30" term comes first, selected, with
            // Name "Net30".
            List<PaymentDescriptionDto> list = _intutiveDb.PaymentTerms.Where(i => i.PMT_Active == true && i.PMT_Description == "Net 30").Select(i => new PaymentDescriptionDto
            {
                Name = i.PMT_Description.Replace(" ", ""),
                Descrption = i.PMT_Description,
                Selected = true
            }).ToList();
            // No OrderBy here, so the other terms follow in whatever order the database returns
            // them.
            list.AddRange(_intutiveDb.PaymentTerms.Where(i => i.PMT_Active == true && i.PMT_Description != "Net 30").Select(i => new PaymentDescriptionDto
            {
                Name=i.PMT_Description.Replace(" ",""),
                Descrption=i.PMT_Description,
                Selected=false
            }).ToList());
            return list;
        }
    }
}
