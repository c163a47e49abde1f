using System;
using System.Collections.Generic;
using Torrozo.Core.Util;

namespace Torrozo.Core.RT.Routine
{
    /// <summary>
    /// A routine whose Monitor calls its steps in order on every poll. Each step has an id and
    /// ends once, with DONE, FAIL or TIMEOUT. A step helper returns (true, outcome) on every pass
    /// that works on its step, including the pass the step ends, and (false, DONE) once the step
    /// ended on an earlier pass, so the caller falls through to the next step. While its step is
    /// still waiting, ExecuteAndWait and EndLoop report RUN, and Delay throws
    /// RoutineBreakException itself.
    /// </summary>
    public class SeqenecRoutine
    {
        private readonly List<int> _done = new List<int>();
        private readonly DeviceTimer _stepTimer = new DeviceTimer();
        private int? _activeId;
        private double _elapsedMs;
        private double _timeoutMs;
        private int _loopStart = -1;
        private int _loopCount;

        /// <summary>
        /// Started by Reset: the time since the routine started.
        /// </summary>
        protected DeviceTimer counter = new DeviceTimer();

        /// <summary>
        /// Free for the derived routine; the steps do not use it.
        /// </summary>
        protected DeviceTimer delayTimer = new DeviceTimer();

        /// <summary>
        /// The pass of the running loop, from 0.
        /// </summary>
        protected int LoopCounter { get; private set; }

        /// <summary>
        /// Seconds in the current step, as read on this pass before its check; the step's timeout
        /// is tested against the same reading.
        /// </summary>
        protected double Elapsed
        {
            get { return _elapsedMs / 1000.0; }
        }

        /// <summary>
        /// The current step's time limit in seconds.
        /// </summary>
        protected int Timeout
        {
            get { return (int)(_timeoutMs / 1000); }
        }

        /// <summary>
        /// Starts the routine afresh: no step has run and counter restarts.
        /// </summary>
        protected void Reset()
        {
            _done.Clear();
            _activeId = null;
            _loopStart = -1;
            LoopCounter = 0;
            counter.Start(0);
        }

        /// <summary>
        /// execute runs once when the step starts; false ends the step with FAIL. Then check is
        /// asked on every pass, before the time limit is tested: true ends it with DONE, null with
        /// FAIL, false waits (RUN) until timeoutMs have passed (TIMEOUT).
        /// </summary>
        protected Tuple<bool, Result> ExecuteAndWait<T>(T id, Func<bool> execute, Func<bool?> check, int timeoutMs)
        {
            int step = Convert.ToInt32(id);
            if (_done.Contains(step))
                return Tuple.Create(false, Result.DONE);
            if (Enter(step, timeoutMs) && !execute())
                return End(step, Result.FAIL);

            _elapsedMs = _stepTimer.GetElapseTime();
            bool? ok = check();
            if (ok == null)
                return End(step, Result.FAIL);
            if (ok.Value)
                return End(step, Result.DONE);
            if (_elapsedMs >= _timeoutMs)
                return End(step, Result.TIMEOUT);
            return Tuple.Create(true, Result.RUN);
        }

        /// <summary>
        /// Runs action once: DONE if it returns true, FAIL if not.
        /// </summary>
        protected Tuple<bool, Result> Execute(int id, Func<bool> action)
        {
            if (_done.Contains(id))
                return Tuple.Create(false, Result.DONE);
            Enter(id, 0);
            return End(id, action() ? Result.DONE : Result.FAIL);
        }

        /// <summary>
        /// Tests check once: DONE if it returns true, FAIL if not.
        /// </summary>
        protected Tuple<bool, Result> Check(int id, Func<bool> check)
        {
            return Execute(id, check);
        }

        /// <summary>
        /// Runs action once when the step starts (false ends it with FAIL), then throws
        /// RoutineBreakException on every pass until timeMs have passed, and ends with DONE.
        /// </summary>
        protected Tuple<bool, Result> Delay(int id, Func<bool> action, double timeMs)
        {
            if (_done.Contains(id))
                return Tuple.Create(false, Result.DONE);
            if (Enter(id, timeMs) && !action())
                return End(id, Result.FAIL);

            _elapsedMs = _stepTimer.GetElapseTime();
            if (_elapsedMs < timeMs)
                throw new RoutineBreakException();
            return End(id, Result.DONE);
        }

        /// <summary>
        /// Starts a loop of count passes over the steps up to EndLoop; action runs at the start of
        /// every pass.
        /// </summary>
        protected Tuple<bool, Result> Loop(int id, Func<bool> action, int count)
        {
            if (_done.Contains(id))
                return Tuple.Create(false, Result.DONE);
            if (_loopStart < 0)
            {
                LoopCounter = 0;
                _loopCount = count;
            }
            _loopStart = _done.Count;
            Enter(id, 0);
            return End(id, action() ? Result.DONE : Result.FAIL);
        }

        /// <summary>
        /// Ends a pass: while passes remain, the steps from Loop on are undone and RUN is reported,
        /// so the next poll starts the next pass; after the last pass the step ends with DONE.
        /// </summary>
        protected Tuple<bool, Result> EndLoop(int id, Func<bool> action)
        {
            if (_done.Contains(id))
                return Tuple.Create(false, Result.DONE);
            Enter(id, 0);
            if (!action())
                return End(id, Result.FAIL);

            LoopCounter++;
            if (LoopCounter < _loopCount)
            {
                _done.RemoveRange(_loopStart, _done.Count - _loopStart);
                return Tuple.Create(true, Result.RUN);
            }
            _loopStart = -1;
            return End(id, Result.DONE);
        }

        /// <summary>
        /// Makes id the current step; true if it was not the current step already.
        /// </summary>
        private bool Enter(int id, double timeoutMs)
        {
            if (_activeId == id)
                return false;
            _activeId = id;
            _timeoutMs = timeoutMs;
            _elapsedMs = 0;
            _stepTimer.Start(0);
            return true;
        }

        private Tuple<bool, Result> End(int id, Result result)
        {
            _done.Add(id);
            return Tuple.Create(true, result);
        }
    }
}
