/*
 * Contract for reading sales order details by order id or by serial number.
 */
using Jalredex.TicketingSystem.API.Models;

namespace Jalredex.TicketingSystem.API.Repository
{
    public interface ISalesOrderRepository
    {
        SalesOrderDto GetSaleOrderInfo(string saleOrderId);
        SalesOrderbySerialNoDto GetOrderInfobySerialNo(string serialNo);
    }
}
