/*
 * Defines both sides of the link between the equipment and a factory-automation host. The host
 * reports its communication, control and spooling state as read-only properties. It is started
 * with an IHostCallback and a model file path, and is sent events and alarms with values keyed by
 * name, such as the DVIDName keys. Through the callback the host reads status values and asks for
 * start, pause, resume, abort or a recipe run. Each request returns success and gives its reason
 * through an out string.
 */
using System.Collections.Generic;

namespace Torrozo.RT.FactoryAutomation
{
    public static class DVIDName
    {
        public const string EventName = "EventName";
        public const string LotId = "LotId";
        public const string RecipeId = "RecipeId";
    }

    public interface IFaHost
    {
        string FaCommunicationState { get; }
        string FaControlState { get; }
        string FaControlSubState { get; }
        bool IsConnected { get; }

        int SpoolingState { get; }
        string SpoolingActual { get; }
        string SpoolingTotal { get; }
        string SpoolingFullTime { get; }
        string SpoolingStartTime { get; }
        bool IsSpoolingEnable { get; }

        void Initialize(IHostCallback equipment, string modelFile);
        void Terminate();

        void Enable();
        void Disable();
        void SetLocalControl();
        void SetRemoteControl();

        void NotifyEvent(string eventName, Dictionary<string, string> dvid);

        void NotifyAlarm(string alarmName, Dictionary<string, string> dvid);
    }

    public interface IHostCallback
    {
        string GetSvidValue(string svName);

        List<string> GetListSvidValue(string svName);

        bool Start(out string reason);

        bool Pause(out string reason);

        bool Resume(out string reason);

        bool Abort(out string reason);

        bool RunRecipe(string lotId, string recipeName, out string reason);
    }
}
