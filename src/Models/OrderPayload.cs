using System.Collections.Generic;

namespace QuaneBex.Models
{
    /// <summary>
    /// الطلب كما ترسله صفحة نقطة البيع. Field names are the page's JSON names.
    /// </summary>
    public class OrderPayload
    {
        /// <summary>
        /// A key the page leaves out keeps the default here: empty text, zero, or an empty item
        /// list.
        /// </summary>
        public int daily_order_number { get; set; }
        public string invoice_number { get; set; } = "";
        public string sale_date { get; set; } = "";
        public string order_type { get; set; } = "";
        public string table_number { get; set; } = "";
        public string customer_name { get; set; } = "";
        public string customer_phone { get; set; } = "";
        public string cashier_name { get; set; } = "";
        public List<OrderItemPayload> items { get; set; } = new();
        public decimal total_amount { get; set; }
        public decimal discount_amount { get; set; }
        public decimal tax_amount { get; set; }
        public decimal paid_amount { get; set; }
        public decimal change_amount { get; set; }
    }

    /// <summary>
    /// One order line. Each kitchen ticket gets only the lines whose category is in that printer's
    /// list.
    /// </summary>
    public class OrderItemPayload
    {
        public string name { get; set; } = "";
        /// <summary>Matched, case ignored, against each kitchen printer's TargetCategories.</summary>
        public string category { get; set; } = "";
        /// <summary>
        /// Kitchen tickets show this as "[ 2x ]" before the item name.
        /// </summary>
        public int quantity { get; set; }
        public decimal unit_price { get; set; }
        public decimal total_price { get; set; }
        public string notes { get; set; } = "";
    }
}
