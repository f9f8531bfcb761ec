using System.Windows.Controls;

namespace Labs.Filtering
{
    /// <summary>
    /// 带筛选的表格，界面只用到DataGrid本身的成员
    /// </summary>
    public class FilteringDataGrid : DataGrid
    {
    }
}
