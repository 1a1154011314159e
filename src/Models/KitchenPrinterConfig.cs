using System.Collections.Generic;

namespace QuaneBex.Models
{
    /// <summary>طابعة شبكة للمطبخ أو البار، تستقبل أصناف الفئات المحددة لها.</summary>
    public class KitchenPrinterConfig
    {
        public int Id { get; set; }
        public string Name { get; set; } = "";
        public string IpAddress { get; set; } = "";
        public int Port { get; set; } = 9100;
        public bool IsEnabled { get; set; } = true;
        public List<string> TargetCategories { get; set; } = new();
    }
}
