/*
 * Builds raw ESC/POS byte streams for three printouts: a customer receipt, a kitchen or bar ticket
 * for one section's items, and a test slip. Each public builder opens its own MemoryStream and
 * three local writers that share it, so bytes come out exactly in call order. Control sequences
 * from the static arrays go in through WriteBytes, and text is encoded with the code page from
 * GetArabicEncoding before it is written. Every builder starts with ESC_INIT, sets alignment and
 * size before each block, and ends with blank lines and PAPER_CUT. The caller gets the finished
 * bytes and does the sending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using QuaneBex.Models;
using System.IO;

namespace QuaneBex.Services
{
    /// <summary>
    /// مصمم أوامر الطباعة الحرارية الخام (ESC/POS) لدعم اللغة العربية وتنسيق الفواتير الاحترافي.
    /// </summary>
    public class EscPosGenerator
    {
        // الأوامر الأساسية
        private static readonly byte[] ESC_INIT = new byte[] { 0x1B, 0x40 };
        private static readonly byte[] ALIGN_CENTER = new byte[] { 0x1B, 0x61, 0x01 };
        private static readonly byte[] ALIGN_LEFT = new byte[] { 0x1B, 0x61, 0x00 };
        private static readonly byte[] ALIGN_RIGHT = new byte[] { 0x1B, 0x61, 0x02 };
        private static readonly byte[] BOLD_ON = new byte[] { 0x1B, 0x45, 0x01 };
        private static readonly byte[] BOLD_OFF = new byte[] { 0x1B, 0x45, 0x00 };
        private static readonly byte[] TEXT_DOUBLE_SIZE = new byte[] { 0x1D, 0x21, 0x11 };
        private static readonly byte[] TEXT_DOUBLE_HEIGHT = new byte[] { 0x1D, 0x21, 0x01 };
        private static readonly byte[] TEXT_NORMAL = new byte[] { 0x1D, 0x21, 0x00 };
        private static readonly byte[] PAPER_CUT = new byte[] { 0x1D, 0x56, 0x41, 0x03 };
        private static readonly byte[] DRAWER_KICK = new byte[] { 0x1B, 0x70, 0x00, 0x19, 0xFA }; // نبضة فتح درج النقود

        /// <summary>
        /// .NET Core only offers code page 1256 after the code-pages provider is registered, so
        /// registration comes first. If either step throws, text falls back to UTF-8 bytes. This
        /// runs once per printout.
        /// </summary>
        private static System.Text.Encoding GetArabicEncoding()
        {
            try
            {
                System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
                return System.Text.Encoding.GetEncoding(1256); // Windows-1256 (Arabic)
            }
            catch
            {
                return System.Text.Encoding.UTF8;
            }
        }

        /// <summary>بايت فتح الدرج للاستخدام المستقل.</summary>
        public static byte[] GetCashDrawerCommand() => DRAWER_KICK;

        /// <summary>صمم فاتورة الزبون المرتبة والمنسقة بالكامل.</summary>
        public static byte[] GenerateCustomerReceipt(OrderPayload order, bool openDrawer = true)
        {
            // The local writers close over ms and enc, so the order of the calls below is the byte
            // order of the job.
            using var ms = new MemoryStream();
            var enc = GetArabicEncoding();

            void WriteBytes(byte[] b) => ms.Write(b, 0, b.Length);
            void WriteText(string t)
            {
                var bytes = enc.GetBytes(t);
                ms.Write(bytes, 0, bytes.Length);
            }
            // Each line ends in CR LF, and the terminator is encoded together with the text.
            void WriteLine(string t = "") => WriteText(t + "\r\n");

            // ESC_INIT comes first so that modes left over from an earlier job do not carry over.
            // When a drawer pulse is requested, it follows right after, ahead of all text.
            WriteBytes(ESC_INIT);
            if (openDrawer) WriteBytes(DRAWER_KICK);

            WriteBytes(ALIGN_CENTER);
            WriteBytes(BOLD_ON);
            WriteBytes(TEXT_DOUBLE_SIZE);
            WriteLine("كافتيريا وبوفيه النخيل الذهبي");
            // TEXT_NORMAL cancels only the size and not bold, so the tagline, address and
            // separator stay bold until BOLD_OFF further down.
            WriteBytes(TEXT_NORMAL);
            WriteLine("طعم أصيل ومذاق لا ينسى");
            WriteLine("صنعاء - خدمة التوصيل: 700000000");
            WriteLine("------------------------------------------");

            WriteBytes(ALIGN_RIGHT);
            WriteBytes(BOLD_ON);
            WriteBytes(TEXT_DOUBLE_HEIGHT);
            WriteLine("رقم الطلب اليومي: #" + order.daily_order_number);
            WriteBytes(TEXT_NORMAL);
            WriteBytes(BOLD_OFF);
            WriteLine("رقم الفاتورة: " + order.invoice_number);
            WriteLine("التاريخ: " + order.sale_date);
            // With no table number the tail is empty, so the line is just the order type followed
            // by a trailing space.
            WriteLine("نوع الطلب: " + order.order_type + " " + (string.IsNullOrEmpty(order.table_number) ? "" : " - طاولة: " + order.table_number));
            // The phone number is printed only when a customer name is present.
            if (!string.IsNullOrEmpty(order.customer_name)) WriteLine("العميل: " + order.customer_name + " " + order.customer_phone);
            if (!string.IsNullOrEmpty(order.cashier_name)) WriteLine("الكاشير: " + order.cashier_name);

            WriteLine("------------------------------------------");
            WriteBytes(BOLD_ON);
            // The widths 20, 5, 8 and 8 plus three spaces make 44 characters per row. Padding
            // counts chars, not printed width.
            WriteLine(string.Format("{0,-20} {1,5} {2,8} {3,8}", "الصنف", "الكمية", "السعر", "الإجمالي"));
            WriteBytes(BOLD_OFF);
            WriteLine("------------------------------------------");

            foreach (var it in order.items)
            {
                // A 25-character name is cut to its first 20. N0 prints amounts in the current
                // culture with no decimals, so in en-US 12500 prints as 12,500.
                WriteLine(string.Format("{0,-20} {1,5} {2,8:N0} {3,8:N0}", it.name.Length > 20 ? it.name.Substring(0, 20) : it.name, it.quantity, it.unit_price, it.total_price));
                if (!string.IsNullOrWhiteSpace(it.notes))
                {
                    WriteLine("   * " + it.notes);
                }
            }

            WriteLine("------------------------------------------");
            WriteBytes(ALIGN_RIGHT);
            WriteBytes(BOLD_ON);
            WriteLine($"المجموع: {order.total_amount:N0} ر.ي");
            if (order.discount_amount > 0) WriteLine($"الخصم: {order.discount_amount:N0} ر.ي");
            if (order.tax_amount > 0) WriteLine($"الضريبة: {order.tax_amount:N0} ر.ي");
            WriteBytes(TEXT_DOUBLE_HEIGHT);
            // The net figure is computed here rather than read from the order. For example, total
            // 5000, discount 500 and tax 250 print 4,750. The discount and tax lines above appear
            // only when positive, but this line always prints.
            WriteLine($"الصافي المطلوب: {order.total_amount - order.discount_amount + order.tax_amount:N0} ر.ي");
            WriteBytes(TEXT_NORMAL);
            WriteBytes(BOLD_OFF);

            // change_amount is printed as the order supplies it and is not derived from the paid
            // and net figures.
            if (order.paid_amount > 0)
            {
                WriteLine($"المدفوع نقداً: {order.paid_amount:N0} ر.ي");
                WriteLine($"المتبقي: {order.change_amount:N0} ر.ي");
            }

            WriteLine("------------------------------------------");
            WriteBytes(ALIGN_CENTER);
            WriteLine("شكراً لزيارتكم كافتيريا النخيل الذهبي");
            WriteLine("نسعد دائماً بخدمتكم");
            // This string plus the CR LF that WriteLine adds gives three line breaks of feed
            // before the cut.
            WriteLine("\r\n\r\n");
            WriteBytes(PAPER_CUT);

            // ToArray copies the buffer before the using declaration disposes the stream.
            return ms.ToArray();
        }

        /// <summary>صمم فاتورة تيكت المطبخ أو بار المشروبات الواضحة وبرمز ترقيم الطلب الكبير.</summary>
        public static byte[] GenerateKitchenTicket(OrderPayload order, string sectionName, List<OrderItemPayload> sectionItems)
        {
            // The body comes only from sectionItems, so the caller decides which items belong
            // under sectionName. The order is read for header fields only.
            using var ms = new MemoryStream();
            var enc = GetArabicEncoding();

            void WriteBytes(byte[] b) => ms.Write(b, 0, b.Length);
            void WriteText(string t)
            {
                var bytes = enc.GetBytes(t);
                ms.Write(bytes, 0, bytes.Length);
            }
            void WriteLine(string t = "") => WriteText(t + "\r\n");

            WriteBytes(ESC_INIT);
            WriteBytes(ALIGN_CENTER);
            WriteBytes(BOLD_ON);
            // Double size stays on for both the section name and the order number lines.
            WriteBytes(TEXT_DOUBLE_SIZE);
            WriteLine("*** " + sectionName + " ***");
            WriteLine("طلب رقم: #" + order.daily_order_number);
            WriteBytes(TEXT_NORMAL);
            WriteLine("النوع: " + order.order_type + " " + (string.IsNullOrEmpty(order.table_number) ? "" : " - طاولة: " + order.table_number));
            // The time is the moment of printing from the local clock, in 12-hour form, not the
            // sale date.
            WriteLine($"الوقت: {DateTime.Now:hh:mm tt} | فاتورة: #{order.invoice_number}");
            WriteLine("==========================================");

            WriteBytes(ALIGN_RIGHT);
            WriteBytes(BOLD_ON);
            // Bold double height stays on across the loop, so every item line prints large.
            WriteBytes(TEXT_DOUBLE_HEIGHT);

            foreach (var it in sectionItems)
            {
                WriteLine($"[ {it.quantity}x ]  {it.name}");
                if (!string.IsNullOrWhiteSpace(it.notes))
                {
                    // A note drops to normal size and then restores double height, so the next
                    // item prints large again. Bold stays on throughout.
                    WriteBytes(TEXT_NORMAL);
                    WriteLine("   ⚠️ ملاحظة: " + it.notes);
                    WriteBytes(TEXT_DOUBLE_HEIGHT);
                }
            }

            WriteBytes(TEXT_NORMAL);
            WriteBytes(BOLD_OFF);
            WriteLine("==========================================");
            WriteLine("\r\n\r\n");
            WriteBytes(PAPER_CUT);

            return ms.ToArray();
        }

        /// <summary>صمم تذكرة ورقة اختبار الطباعة.</summary>
        public static byte[] GenerateTestSlip(string printerName, string endpoint)
        {
            using var ms = new MemoryStream();
            var enc = GetArabicEncoding();

            void WriteBytes(byte[] b) => ms.Write(b, 0, b.Length);
            void WriteText(string t)
            {
                var bytes = enc.GetBytes(t);
                ms.Write(bytes, 0, bytes.Length);
            }
            void WriteLine(string t = "") => WriteText(t + "\r\n");

            // The endpoint and printer label come from the caller. The status line is fixed text
            // and prints whether or not any check was made.
            WriteBytes(ESC_INIT);
            WriteBytes(ALIGN_CENTER);
            WriteBytes(BOLD_ON);
            WriteBytes(TEXT_DOUBLE_SIZE);
            WriteLine("كافتيريا النخيل الذهبي");
            WriteBytes(TEXT_NORMAL);
            WriteLine("تجربة الطباعة المباشرة");
            WriteLine("------------------------------------------");
            WriteBytes(ALIGN_RIGHT);
            WriteLine("الطابعة: " + printerName);
            WriteLine("المنفذ: " + endpoint);
            WriteLine($"التاريخ والوقت: {DateTime.Now:yyyy-MM-dd hh:mm:ss tt}");
            WriteLine("الحالة: متصل بنجاح 100% ✅");
            WriteLine("------------------------------------------");
            WriteLine("\r\n\r\n");
            WriteBytes(PAPER_CUT);

            return ms.ToArray();
        }
    }
}
