/*
 * Plain field holder built with WBOrder and PBFactoryName. Its other text fields start as "" and
 * its four int counts as 0, and it has no logic of its own.
 */
namespace WPFExcelReport
{
    /// <summary>
    /// 织造单在某工厂的统计：织造单+工厂标识一条
    /// </summary>
    public class WVFactory
    {
        public string VKPAUFNUM = "";
        public string KDKUNDNA = "";
        public string VKPWUTERM = "";
        public string STDBATCHNO = "";
        public string ARTICLE = "";
        public string SBEAMLENG = "";
        public string SBEAMNO = "";
        public string WEFTYARNSTATUS = "";
        public string WBOrder = "";
        public string WBFactoryName = "";
        public string PBFactoryName = "";
        public int PBRunning;
        public int PBFinished;
        public int PBWaiting;
        public int PBPlan;

        public WVFactory(string WBOrder, string PBFactoryName)
        {
            this.WBOrder = WBOrder;
            this.PBFactoryName = PBFactoryName;
        }
    }
}
