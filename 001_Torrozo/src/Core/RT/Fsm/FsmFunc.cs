namespace Torrozo.Core.RT.Fsm
{
    /// <summary>
    /// A transition handler or an enter/exit action; param holds the posted message's arguments
    /// (null on a timer tick). A handler's true takes the transition, false keeps the state.
    /// </summary>
    public delegate bool FsmFunc(object[] param);
}
