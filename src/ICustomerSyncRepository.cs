/*
 * Declares the contract for syncing customer contacts: read the last sync log, fetch contacts
 * since a date, by day or in full, and insert or update them. Each fetch variant also hands back a
 * sync log id through an out parameter.
 */
using System;
using System.Collections.Generic;
using Jalredex.TicketingSystem.API.Models;
using Jalredex.TicketingSystem.EntityModel;

namespace Jalredex.TicketingSystem.API.Repository
{
   public interface ICustomerSyncRepository
    {
        CustomerContactSyncLog GetLastRunCustomerSyncLog();
        List<CustomerContactDto> GetCustomerContactsFromIntutive(DateTime lastRunDate, string currentUser, out int syncLogId);
        List<CustomerContactDto> GetCustomerContactsFromIntutiveByDay(DateTime lastRunDate, string currentUser, out int syncLogId);
        List<CustomerContactDto> GetAllCustomerContactsFromIntutive(string currentUser, out int syncLogId);
        /// <summary>
        /// Takes a sync log id alongside the contacts, the same kind of id the fetch methods return
        /// through their out parameter.
        /// </summary>
        bool InsertOrUpdateTTSCustomerContact(List<CustomerContactDto> contacts, string currentUser, int syncLogId);
    }
}
