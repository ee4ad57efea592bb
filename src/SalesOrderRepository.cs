/*
 * Reads sales order details from the Intutive database through two stored procedures, each call
 * opening and disposing its own context. A missing order yields an empty DTO rather than null. For
 * a lookup by order id, the warranty flag is derived from the ship date and the warranty length
 * found for the model through ModelRepository.
 */
using Jalredex.TicketingSystem.EntityModel;
using Jalredex.TicketingSystem.API.Models;
using System.Linq;
using System;

namespace Jalredex.TicketingSystem.API.Repository
{
    public class SalesOrderRepository : ISalesOrderRepository
    {
        public SalesOrderDto GetSaleOrderInfo(string saleOrderId)
        {
            SalesOrderDto salesOrder = new SalesOrderDto();
            using (Intutive_Entities _intutiveDb = new Intutive_Entities())
            {
                // Only the first row is used if the procedure returns several.
                var data = _intutiveDb.TTS_uspGetSalesOrder(saleOrderId).FirstOrDefault();
                if (data != null)
                {
                    salesOrder = new SalesOrderDto
                    {
                        CustomerID=data.CUS_CustomerID,
                        CorporateName = data.CUS_CorpName,
                        Contact = data.Contact,
                        CorporateEmail = data.Email,
                        CorporatePhoneExt = data.CUS_CorpPhoneExt,
                        CorporatePhone=string.IsNullOrWhiteSpace(data.Phone)?data.CUS_CorpPhone:data.Phone,
                        TrackingNumber = data.ST_TrackingNumber,
                        ShipDate = data.SH_ShipDate,
                        BillTo = data.BillTo,
                        ShipTo = data.ShipTo,
                        Model=data.Model
                    };
                    // An order not shipped yet has no warranty.
                    salesOrder.IsWarranty = salesOrder.ShipDate.HasValue && IsWarranty(salesOrder.Model, salesOrder.ShipDate.Value);
                }
                return salesOrder;

            }
        }
        public SalesOrderbySerialNoDto GetOrderInfobySerialNo(string serialNo)
        {
            // Returned unchanged, with default property values, when no row matches the serial
            // number.
            SalesOrderbySerialNoDto salesOrder = new SalesOrderbySerialNoDto();
            using (Intutive_Entities _intutiveDb = new Intutive_Entities())
            {
                var data = _intutiveDb.TTS_uspOrderInfobySerialNo(serialNo).FirstOrDefault();
                if (data != null)
                {
                    salesOrder = new SalesOrderbySerialNoDto
                    {
                        SerialNumber=data.SER_SerialNumber,
                        OrderNumber=data.SOM_SalesOrderID,
                        ShipDate=data.SH_ShipDate,
                    };
                }
                return salesOrder;

            }
        }

        /// <summary>
        /// Takes the first warranty entry whose Model contains the given model as a substring, so
        /// "X1" also matches an entry for "X100"; with no match the result is false. Coverage is
        /// inclusive: with a 12-month warranty, an order shipped on the 15th is covered through the
        /// 15th twelve months later, judged on the UTC date, and AddMonths clamps to the last day
        /// of a shorter month.
        /// </summary>
        private bool IsWarranty(string model,DateTime shipDate)
        {
            bool isWarranty = false;
            IModelRepository modelRepository = new ModelRepository();
            var data=modelRepository.ModelWarrenties().Where(x => x.Model.Contains(model)).FirstOrDefault();
            if (data != null)
            {
                if (DateTime.UtcNow.Date <= shipDate.Date.AddMonths(data.Warrenty))
                    isWarranty = true;
            }
            return isWarranty;
        }
    }
}
