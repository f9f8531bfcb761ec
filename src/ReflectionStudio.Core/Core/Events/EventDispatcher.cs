/*
 * Carries status text and UI messages from report code to the host through one shared Instance.
 * The host subscribes to OnStatus and OnUIMessage. Because of the null-conditional invoke, raising
 * an event with no subscribers does nothing.
 */
using System;

namespace ReflectionStudio.Core.Events
{
    public enum StatusEventType
    {
        FinishedJob,
        General,
        Undefine,
        INFO
    }

    /// <summary>
    /// 事件分发：状态消息和界面消息由宿主程序处理
    /// </summary>
    public class EventDispatcher
    {
        public static readonly EventDispatcher Instance = new EventDispatcher();

        public event Action<string, StatusEventType> OnStatus;
        public event Action<object, object> OnUIMessage;

        public void RaiseStatus(string message, StatusEventType type)
        {
            OnStatus?.Invoke(message, type);
        }

        public void RaiseUIMessage(object sender, object message)
        {
            OnUIMessage?.Invoke(sender, message);
        }
    }
}
