namespace Torrozo.Core.RT.Fsm
{
    /// <summary>
    /// An entity that RTEntity can post operator commands to, after asking Check.
    /// </summary>
    public interface IEntity
    {
        bool Check(int msg, out string reason, params object[] args);

        void PostMsg<T>(T msg, params object[] args) where T : struct;
    }
}
