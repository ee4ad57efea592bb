/*
 * An Entity Framework context over the database named by the Intutive_Entities connection string,
 * with two mapped tables and one typed method per database function. Each method passes the
 * schema-qualified, double-quoted function name and its arguments to DatabaseFunctions.Query.
 * Query calls the function with SELECT * FROM and loads the rows into a List of the matching
 * result class.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;

namespace Jalredex.TicketingSystem.EntityModel
{
    /// <summary>
    /// The ERP database: its lookup tables and the functions behind its function imports.
    /// </summary>
    public class Intutive_Entities : DbContext
    {
        static Intutive_Entities()
        {
            // A null initializer stops EF from creating or checking the database schema for this
            // context. It is set once in the static constructor, before any instance is built.
            Database.SetInitializer<Intutive_Entities>(null);
        }

        public Intutive_Entities() : base("name=Intutive_Entities")
        {
        }

        public DbSet<MMTS> MMTS { get; set; }
        public DbSet<PaymentTerm> PaymentTerms { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Without pluralising, the sets map to tables named after their classes, MMTS and
            // PaymentTerm.
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
        }

        public List<TTS_uspGetIntuitiveCustomerContactDetails_Result> TTS_uspGetIntuitiveCustomerContactDetails(DateTime lastRunDate)
        {
            // The name is quoted part by part because the function lives in the dbo schema;
            // lastRunDate becomes its only parameter.
            return Database.Query<TTS_uspGetIntuitiveCustomerContactDetails_Result>("\"dbo\".\"TTS_uspGetIntuitiveCustomerContactDetails\"", lastRunDate);
        }

        public List<TTS_uspGetIntuitiveCustomerContact_Init_Result> TTS_uspGetIntuitiveCustomerContact_Init()
        {
            return Database.Query<TTS_uspGetIntuitiveCustomerContact_Init_Result>("\"dbo\".\"TTS_uspGetIntuitiveCustomerContact_Init\"");
        }

        public List<TTS_uspGetIntuitiveCustomerContactDetailsByDay_Result> TTS_uspGetIntuitiveCustomerContactDetailsByDay(int days)
        {
            return Database.Query<TTS_uspGetIntuitiveCustomerContactDetailsByDay_Result>("\"dbo\".\"TTS_uspGetIntuitiveCustomerContactDetailsByDay\"", days);
        }

        public List<TTS_uspAddNewCustomer_Result> TTS_uspAddNewCustomer(string corporateName, string address, string city, string state, string countryCode, string country, string postalCode, string email, string phone, string extension, string fax, string defaultPaymentTerm, string customerType, string shippingFirstName, string shippingLastName, string shippingEmail, string shippingPhone)
        {
            // The seventeen arguments are passed in this signature's order, which must match the
            // function's own parameter order, since they are bound by position.
            return Database.Query<TTS_uspAddNewCustomer_Result>("\"dbo\".\"TTS_uspAddNewCustomer\"", corporateName, address, city, state, countryCode, country, postalCode, email, phone, extension, fax, defaultPaymentTerm, customerType, shippingFirstName, shippingLastName, shippingEmail, shippingPhone);
        }

        public List<TTS_uspGetSalesOrder_Result> TTS_uspGetSalesOrder(string salesOrderId)
        {
            return Database.Query<TTS_uspGetSalesOrder_Result>("\"dbo\".\"TTS_uspGetSalesOrder\"", salesOrderId);
        }

        public List<TTS_uspOrderInfobySerialNo_Result> TTS_uspOrderInfobySerialNo(string serialNo)
        {
            return Database.Query<TTS_uspOrderInfobySerialNo_Result>("\"dbo\".\"TTS_uspOrderInfobySerialNo\"", serialNo);
        }
    }
}
