/*
 * Shows the wait cursor and raises a General status while the object lives; Dispose sets the
 * cursor override back to null, so use it in a using block.
 */
using System;
using System.Windows.Input;
using ReflectionStudio.Core.Events;

namespace ReflectionStudio.Core.Helpers
{
    /// <summary>
    /// 长时间操作：存在期间显示等待光标和状态消息
    /// </summary>
    public class LongOperation : IDisposable
    {
        public LongOperation(object owner, string message)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            EventDispatcher.Instance.RaiseStatus(message, StatusEventType.General);
        }

        public void Dispose()
        {
            Mouse.OverrideCursor = null;
        }
    }
}
