/*
 * Builds a query and export screen for weaving-machine statistics on WPF, backed by Oracle and
 * Excel. SetUp must run first: it takes the connection and service proxy from the parameter
 * dictionary, creates the data helper and makes a detached ABPOS row that holds the search
 * criteria. Window_Loaded adds an empty WBOrder table to the shared setUI dataset. The query fills
 * setUI.ABPOS through GetABPOS, then raises one UI message per row, each with its own helper bound
 * to WBOrder. The export, print and preview buttons all go through GenerateReport, which hands
 * setUI to an RP02SUMReport that shares a hidden Excel agent.
 */
using System;
using System.Data;
using System.Data.OracleClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

using Excel = Microsoft.Office.Interop.Excel;
using System.ComponentModel;
using ReflectionStudio.Components.UserControls;
using System.Collections.Generic;
using ReflectionStudio.Core.Helpers;
using ReflectionStudio.Core.Events;
using System.Diagnostics;
using ReflectionStudio.Core.Database;


namespace WPFExcelReport
{
    /// <summary>
    /// RP02SUM.xaml 的交互逻辑
    /// </summary>
    public partial class RP02SUM : DocumentBase
    {
        #region 变量

        /// <summary>
        /// Taken from the "OracleDB" entry in SetUp and given to every RP02SUMData this window
        /// creates.
        /// </summary>
        public OracleConnection OracleDB;
        public IntexReptServBLClient proxy;
        /// <summary>
        /// Kept so that GenerateReport can build fresh data and report objects from the same
        /// parameters.
        /// </summary>
        private Dictionary<string, Object> dicParamater;

        /// <summary>
        /// Replaced once per ABPOS row during a query, so the date pickers use whichever helper was
        /// created last.
        /// </summary>
        private RP02SUMData m_Data;
        /// <summary>
        /// A separate helper created for each export; its exAgent is shared with m_rpt so both work
        /// on one Excel instance.
        /// </summary>
        private RP02SUMData m_DataX;
        private RP02SUMReport m_rpt;

        public DataSet setResult;
        /// <summary>
        /// Made by NewRow in SetUp and never added to ABPOS; it only carries the query criteria
        /// passed to GetABPOS.
        /// </summary>
        private DataRow dwUIABPOS;

        private DataTable tablePBOrder;
        /// <summary>
        /// Never reset, so ThreadID values keep rising across queries; finishedcount, by contrast,
        /// is zeroed at the start of each query.
        /// </summary>
        private int ThreadCount = 0;
        private int finishedcount = 0;
        private int totalrecord = 0;

        public OracleCommand orlReadCommand = new OracleCommand();

        /// <summary>
        /// Looked up again from the window resources on each access, so every caller sees the same
        /// INTEXDataSet instance.
        /// </summary>
        public INTEXDataSet setUI { get { return (INTEXDataSet)this.TryFindResource("iNTEXDataSet"); } }
        public INTEXDataSet setWorker = new INTEXDataSet();

        #endregion

        public RP02SUM()
        {
            InitializeComponent();
            this.Name = "织造机台统计";
            base.Title = "织造机台统计";
        }

        /// <summary>
        /// The dictionary must contain "OracleDB" and "proxy" entries of the right types, or the
        /// lookups and casts throw before the helper exists.
        /// </summary>
        public override void SetUp(Dictionary<string, object> dicParamater)
        {
            base.SetUp(dicParamater);
            this.InitializeComponent();
            this.dicParamater = dicParamater;
            //给OracleDB赋值
            this.OracleDB = (OracleConnection)dicParamater["OracleDB"];
            this.proxy = (IntexReptServBLClient)dicParamater["proxy"];
            this.orlReadCommand = this.OracleDB.CreateCommand();
            // Registers the OrdNum parameter once with an empty value, so later users of
            // orlReadCommand only need to set Value.
            this.orlReadCommand.Parameters.Add("OrdNum", OracleType.NVarChar).Value = "";

            this.m_Data = new RP02SUMData();
            this.m_Data.OracleDB = this.OracleDB;
            this.m_Data.proxy = this.proxy;

            this.dateChooser = (DatePicker)base.FindName("DateChooser");
            // NewRow gives the row the ABPOS schema without attaching it, so filling criteria does
            // not add a row to the result table.
            this.dwUIABPOS = setUI.ABPOS.NewRow();
        }

        #region 事件处理

        /// <summary>
        /// 保存，实际要求的功能没有实现
        /// </summary>
        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (new LongOperation(this, "读取符合条件的记录"))
                {
                    if (setUI != null)
                    {

                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }

        }

        /// <summary>
        /// 查询
        /// </summary>
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                this.finishedcount = 0;

                // Clears old results and accepts changes, so the merge below starts from an empty
                // dataset with no pending row states.
                setUI.Clear();
                this.zoneQueryCond.IsExpanded = false;
                setUI.AcceptChanges();

                String _CKRS = this.txtKRS.Text.Trim();
                String _CLFD = this.txtLFD.Text.Trim();
                String _CPOS = this.txtPOS.Text.Trim();

                _CKRS = "";
                _CLFD = "";
                _CPOS = "";

                // WBOrder exists only after Window_Loaded; if it is missing, Tables returns null
                // and Clear throws, and the catch below logs that.
                setUI.Tables["WBOrder"].Clear();

                dwUIABPOS["ABPERLKZ"] = " ";
                dwUIABPOS["ABPAUFKRS"] = _CKRS;
                dwUIABPOS["ABPAUFLFD"] = "";
                // Zeros are added before the six-character cut so that short entries are
                // left-padded, for example "42" becomes "000042"; an empty entry leaves the column
                // empty.
                if (_CLFD.Trim().Length > 0) dwUIABPOS["ABPAUFLFD"] = m_Data.Right("000000" + _CLFD, 6);
                dwUIABPOS["ABPAUFPOS"] = "";
                // Same padding to three characters, for example "5" becomes "005".
                if (_CPOS.Trim().Length > 0) dwUIABPOS["ABPAUFPOS"] = m_Data.Right("000" + _CPOS, 3);
                dwUIABPOS["ABPZUGET"] = "0";
                dwUIABPOS["ABPART"] = this.txtArticle.Text.Trim();
                string _dateBegin = this.gsendstartdate.Text.Trim();
                string _dateEnd = this.gsendenddate.Text.Trim();
                // An empty start bound becomes "20000101" and an empty end bound becomes
                // "29990101", so a bound that is not set leaves that side of the range open.
                if (_dateBegin == "")
                {
                    _dateBegin = "20000101";
                }
                if (_dateEnd == "")
                {
                   _dateEnd = "29990101";
                 }
               
                // The range goes in as text, so date-picker values and defaults must share the
                // same eight-digit year-month-day form.
                dwUIABPOS["GISSUEDATE"] = _dateBegin;
                dwUIABPOS["FGETDATE"] = _dateEnd;
                
                //读取符合条件的记录
                using (new LongOperation(this, "读取符合条件的记录"))
                {
                    this.setResult = this.m_Data.GetABPOS(dwUIABPOS);
                    this.setUI.Merge(this.setResult);
                    // The count is taken after the merge, so it covers every ABPOS row now in
                    // setUI.
                    this.totalrecord = this.setUI.ABPOS.Rows.Count;
                }

                //===============================================================
                //遍历所有记录
                foreach (DataRow dr in this.setUI.ABPOS)
                {
                    // Each row gets a new helper with its own ThreadID, and all of them write into
                    // the one WBOrder table of setUI.
                    this.m_Data = new RP02SUMData();
                    this.m_Data.tablePBOrder = setUI.Tables["WBOrder"];
                    this.m_Data.OracleDB = this.OracleDB;
                    this.m_Data.proxy = this.proxy;

                    this.m_Data.ThreadID = this.ThreadCount++;
                    // The helper and the row are passed together, so whoever handles the message
                    // knows which helper's ThreadID and table belong to that row.
                    EventDispatcher.Instance.RaiseUIMessage(m_Data, dr);
                }
             }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// 窗口加载时将表WBOrder加载并关联到setUI表WBOrder中
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                    // Builds the WBOrder schema in code; the three planning counts are Int16, and
                    // the other columns are strings.
                    tablePBOrder = new DataTable("WBOrder");
                    tablePBOrder.Columns.Add("VKPAUFNUM", typeof(String)); 
                    tablePBOrder.Columns.Add("KDKUNDNA", typeof(String)); 
                    tablePBOrder.Columns.Add("VKPWUTERM", typeof(String));
                    tablePBOrder.Columns.Add("ARTICLE", typeof(String));
                    tablePBOrder.Columns.Add("STDBATCHNO", typeof(String));
                    tablePBOrder.Columns.Add("SBEAMLENG", typeof(String));//全幅总米数
                    tablePBOrder.Columns.Add("SBEAMNO", typeof(String));
                    tablePBOrder.Columns.Add("WEFTYARNSTATUS", typeof(String)); //排纬单--WeftYarnAllotStatus，排纬生产状态(1 准时，2 28小时内，3 临时加急，4降级降色降纱，5已生产，6欠料，7已排未生产)，2或3加*
                    tablePBOrder.Columns.Add("WBOrder", typeof(String));
                    tablePBOrder.Columns.Add("WBFactoryName", typeof(String));
                    tablePBOrder.Columns.Add("PBFactoryName", typeof(String));
                    tablePBOrder.Columns.Add("PBRunning", typeof(Int16));
                    tablePBOrder.Columns.Add("PBFinished", typeof(Int16));
                    tablePBOrder.Columns.Add("PBWaiting", typeof(Int16));
                    tablePBOrder.Columns.Add("PBPlan", typeof(Int16));     
                
                    // Merging a table that setUI lacks adds it with these columns, which gives
                    // btnQuery and the per-row helpers a WBOrder table to fill.
                    setUI.Merge(tablePBOrder);
                }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
        }
        #region 主界面表格选择

        /// <summary>
        /// DataGrid选择变化时取得选中行
        /// </summary>
        public void ItemsControls_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DataRowView drView = null;

            try
            {
                ItemsControl ic = sender as ItemsControl;
                ICollectionView icv = CollectionViewSource.GetDefaultView(ic.ItemsSource);
                if (e.AddedItems.Count > 0)
                    drView = e.AddedItems[0] as DataRowView;
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
        }
        #endregion

        #region 时间选择
        private void Date_GotFocus(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// 从时间控件取值到各自的输入框中
        /// </summary>
        private void gsendstartDateChooser_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // The helper turns the picker's selected date into the text that btnQuery later reads
            // as the start bound.
            this.gsendstartdate.Text = this.m_Data.GetDate(sender);
        }
        private void gsendendDateChooser_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // Fills the end-bound text box in the same way.
            this.gsendenddate.Text = this.m_Data.GetDate(sender);
        }
        #endregion

        #region 输出的三个按钮，导出，打印，打印预览
        /// <summary>
        /// 1）“导出”：自动生成EXCEL，保存路径由报表设计界面决定
        /// </summary>
        private void btnReport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //自动生成EXCEL，保存路径由报表设计界面决定
                this.GenerateReport("JustExcel");

            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
        }
        /// <summary>
        /// 2）“打印”：自动生成EXCEL，保存路径由报表设计界面决定，并直接打印报表设计界面指定的页面
        /// </summary>
        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            this.GenerateReport("DirectPrint");
        }
        /// <summary>
        /// 3）“打印预览”功能为自动启动EXCEL并打开生成的报表文件供用户预览、修改和打印
        /// </summary>
        private void btnPrintPreview_Click(object sender, RoutedEventArgs e)
        {
            this.GenerateReport("OpenExcel");
        }
        /// <summary>
        /// 统一输出方式调取
        /// </summary>
        public void GenerateReport(string PrintType)
        {
            // Commits pending edits so that the report reads the current values with no pending
            // row states.
            setUI.AcceptChanges();

            System.Diagnostics.Process[] killexcel = System.Diagnostics.Process.GetProcessesByName("EXCEL");
            
            //<主函数>
            this.m_DataX = new RP02SUMData(this.dicParamater);
            //生成时，不让Excel前台显示
            this.m_DataX.exAgent._app.Visible = false;
            // The Excel agent comes from the helper built with the parameter dictionary, and it is
            // hidden while the file is generated.
            this.m_DataX.OracleDB = this.OracleDB;
            this.m_DataX.proxy = this.proxy;

            // The report reads all of setUI, and PrintType is "JustExcel", "DirectPrint" or
            // "OpenExcel" depending on which button called.
            this.m_rpt = new RP02SUMReport(this.dicParamater);
            this.m_rpt.dsSource = setUI;
            this.m_rpt.PrintType = PrintType;
            this.m_rpt.exAgent = this.m_DataX.exAgent;
            this.m_rpt.WriteExcelReport("EXCEL");
        }

        #endregion
        /// <summary>
        /// 查询条件输入框按键
        /// </summary>
        private void txt_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox tb = sender as TextBox;
           
        }
        #endregion

    }
}
