/*
 * Looks up sales-order data by order id or by serial number. Both keys are bound from the query
 * string and passed unchanged to the repository, whose DTO is returned as JSON.
 */
using System.Web.Http;
using Jalredex.TicketingSystem.API.Models;
using Jalredex.TicketingSystem.API.Repository;

namespace Jalredex.TicketingSystem.API.Controllers
{
    public class SalesOrderController : ApiController
    {
        readonly ISalesOrderRepository _salesOrderRepository = new SalesOrderRepository();

        [HttpGet]
        public SalesOrderDto GetSaleOrderInfo(string saleOrderId)
        {
            return _salesOrderRepository.GetSaleOrderInfo(saleOrderId);
        }

        [HttpGet]
        public SalesOrderbySerialNoDto GetOrderInfobySerialNo(string serialNo)
        {
            return _salesOrderRepository.GetOrderInfobySerialNo(serialNo);
        }
    }
}
