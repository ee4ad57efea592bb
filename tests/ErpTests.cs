/*
 * Checks the repositories that work on the ERP database: pushing a new customer, listing customer
 * types and payment terms, and reading sales orders by order number or by serial number. Results
 * are checked through the returned objects or by direct queries on the ERP database.
 */
using Jalredex.TicketingSystem.API.Models;
using Jalredex.TicketingSystem.API.Repository;
using Xunit;

namespace Backend.Tests
{
    public class ErpTests
    {
        [Fact]
        public void PushesANewCustomerToTheErp()
        {
            var repository = new PushtoIntutiveRepository();
            // A new customer is made of three parts: the company details, the corporate address
            // and the shipping contact.
            var result = repository.Add(new PushtoIntutive
            {
                CustomerInformation = new CustomerInformation { CorporateName = "Pushed Corp", Email = "pushed@example.com", Phone = "555-0300", DefaultPaymentTerm = "Net 30", CustomerType = "ID-1A" },
                CorporateAddress = new CorporateAddress { Address = "1 Main St", City = "Springfield", State = "IL", CountryCode = "US", Country = "United States", PostalCode = "62701" },
                ShippingContactInformation = new ShippingContactInformation { FirstName = "Pat", LastName = "Doe", Email = "pat@example.com", Phone = "555-0301" }
            });
            Assert.False(string.IsNullOrEmpty(result.CustomerID));
            // The unique contact id returned must exist exactly once in the ERP contact table.
            Assert.Equal(1L, (long)Db.Scalar("Intutive_Entities", "SELECT count(*) FROM \"dbo\".\"Contact\" WHERE \"CON_UniqueContactID\" = @p0", result.UniqueContactID));
        }

        [Fact]
        public void ListsCustomerTypesAndPaymentTermsWithTheDefaultFirst()
        {
            var repository = new PushtoIntutiveRepository();
            var types = repository.GetCustomerType();
            // The default customer type is expected first and marked selected.
            Assert.Equal("ID-1A", types[0].Value);
            Assert.True(types[0].Seleted);
            // The next type is expected unselected, and its name is expected to contain no space.
            Assert.True(types.Count > 1 && !types[1].Seleted && !types[1].Name.Contains(" "));

            var terms = repository.GetPaymentDescription();
            // Payment terms follow the same pattern: the default comes first and is selected, and
            // the next one is not.
            Assert.Equal("Net30", terms[0].Name);
            Assert.True(terms[0].Selected);
            Assert.True(terms.Count > 1 && !terms[1].Selected);
        }

        [Fact]
        public void ReadsSalesOrdersWithTheirWarranty()
        {
            var repository = new SalesOrderRepository();
            var recent = repository.GetSaleOrderInfo("SO-1001");
            Assert.Equal("JX-100", recent.Model);
            // The seeded order SO-1001 is expected to be under warranty, and SO-1002 is not.
            Assert.True(recent.IsWarranty);
            Assert.False(repository.GetSaleOrderInfo("SO-1002").IsWarranty);
            // An unknown order gives an object with empty fields rather than null.
            Assert.Null(repository.GetSaleOrderInfo("SO-NONE").CorporateName);
            // Adds an order with no ship date; ON CONFLICT DO NOTHING lets the test run again on a
            // database that already holds it.
            Db.Scalar("Intutive_Entities", "INSERT INTO \"dbo\".\"SalesOrder\" (\"SOM_SalesOrderID\", \"SOM_CustomerID\", \"SOM_ContactID\", \"SOM_Model\") VALUES ('SO-UNSHIPPED', 'C00001', 1, 'JX-100') ON CONFLICT DO NOTHING");
            var unshipped = repository.GetSaleOrderInfo("SO-UNSHIPPED");
            Assert.Null(unshipped.ShipDate);
            // With no ship date, the order is not expected to be under warranty.
            Assert.False(unshipped.IsWarranty);

            var bySerial = repository.GetOrderInfobySerialNo("SN-1001-A");
            Assert.Equal("SO-1001", bySerial.OrderNumber);
            // An unknown serial number likewise gives an object whose order number is null.
            Assert.Null(repository.GetOrderInfobySerialNo("SN-NONE").OrderNumber);
        }
    }
}
