/*
 * Opens a window with an RP02SUM document above a status line. It calls SetUp with a connection, a
 * report-service client, a company and an Excel file read from App.config, then links
 * EventDispatcher to the window. Each UI message, a BaseFunction with a DataRow, is queued at
 * Background priority to run BuildABPOS on the UI thread and is counted as a job. Status texts
 * containing <-FinishedJobs-> count one finished job, and both placeholders are replaced by the
 * counts before display.
 */
namespace WPFExcelReport
{
    using ReflectionStudio.Core.Events;
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Data;
    using System.Data.OracleClient;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;

    /// <summary>
    /// 启动：宿主窗口加载RP02SUM，按App.config的设置传入参数，处理EventDispatcher的消息
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Application app = new Application();
            RP02SUM document = new RP02SUM();
            TextBlock txtStatus = new TextBlock();
            DockPanel panel = new DockPanel();
            DockPanel.SetDock(txtStatus, Dock.Bottom);
            panel.Children.Add(txtStatus);
            panel.Children.Add(document);
            Window window = new Window { Title = document.Title, Content = panel };

            Dictionary<string, object> dicParamater = new Dictionary<string, object>();
            dicParamater["OracleDB"] = new OracleConnection(ConfigurationManager.AppSettings["OracleDB"]);
            dicParamater["proxy"] = new IntexReptServBLClient(ExcelAgent.MapPath(ConfigurationManager.AppSettings["IntexDatabase"]));
            dicParamater["Company"] = ConfigurationManager.AppSettings["Company"];
            dicParamater["ExcelFile"] = ConfigurationManager.AppSettings["ExcelFile"];
            document.SetUp(dicParamater);

            int finishedJobs = 0;
            int totalJobs = 0;
            //每条记录在界面线程空闲时生成，记录属于界面表格的数据集
            EventDispatcher.Instance.OnUIMessage += (sender, message) =>
            {
                // When all jobs are done, the next message starts a new batch: after 5 of 5, it
                // shows as 0 of 1.
                if (finishedJobs == totalJobs)
                {
                    finishedJobs = 0;
                    totalJobs = 0;
                }
                totalJobs++;
                // A sender that is not a BaseFunction, or a message that is not a DataRow, throws
                // only when the queued action runs.
                window.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => ((BaseFunction)sender).BuildABPOS((DataRow)message)));
            };
            EventDispatcher.Instance.OnStatus += (status, type) =>
            {
                if (status.Contains("<-FinishedJobs->"))
                {
                    finishedJobs++;
                }
                txtStatus.Text = status.Replace("<-FinishedJobs->", finishedJobs.ToString()).Replace("<-TotalJobs->", totalJobs.ToString());
            };
            app.Run(window);
        }
    }
}
