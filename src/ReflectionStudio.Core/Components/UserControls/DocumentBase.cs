/*
 * Base control for report screens loaded by a host window. The host passes its parameters to
 * SetUp, which here only traces Title and is virtual so a report screen can override it.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using ReflectionStudio.Core.Events;

namespace ReflectionStudio.Components.UserControls
{
    /// <summary>
    /// 文档基类：宿主窗口加载的报表界面
    /// </summary>
    public class DocumentBase : UserControl
    {
        public string Title { get; set; }

        public DatePicker dateChooser;

        /// <summary>
        /// 宿主传入参数（OracleDB, proxy, Company, ExcelFile）
        /// </summary>
        public virtual void SetUp(Dictionary<string, object> dicParamater)
        {
            Tracer.Verbose(Title, "SetUp");
        }
    }
}
