/*
 * Pairs a list of ActivityDto entries with a plain list of strings.
 */
using System.Collections.Generic;

namespace Jalredex.TicketingSystem.API.Models
{
    public class ActivityFollowingDto
    {
        public List<ActivityDto> Activities { get; set; }
        public List<string> Followings { get; set; }
    }
}
