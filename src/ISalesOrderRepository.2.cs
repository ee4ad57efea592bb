using Jalredex.TicketingSystem.EntityModel;
using Jalredex.TicketingSystem.API.Models;

namespace Jalredex.TicketingSystem.API.Repository
{
    public interface ISalesOrderRepository
    {
        /// <summary>
        /// Two ways to read order data: by sales order id, or by product serial number.
        /// </summary>
        SalesOrderDto GetSaleOrderInfo(string saleOrderId);
        SalesOrderbySerialNoDto GetOrderInfobySerialNo(string serialNo);
    }
}
