/*
 * The key type for the machine's transition table: a pair of state types with value equality and a
 * hash over both types.
 */
using System;

namespace Telerik.MobileTesting.Communication
{
    public class StateTransition
    {
        protected Type CurrentStateType;
        protected Type NextStateType;

        public override int GetHashCode()
        {
            return 527 * CurrentStateType.GetHashCode() + 31 * NextStateType.GetHashCode();
        }

        /// <summary>
        /// Only the two Type values are compared, so keys of different generic subclasses that hold
        /// the same pair are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as StateTransition;
            return other != null && this.CurrentStateType == other.CurrentStateType && this.NextStateType == other.NextStateType;
        }
    }

    public class StateTransition<T1, T2> : StateTransition
        where T1 : IConnectionState
        where T2 : IConnectionState
    {
        public StateTransition()
        {
            CurrentStateType = typeof(T1);
            NextStateType = typeof(T2);
        }

        /// <summary>
        /// Lets the machine build a key from runtime types, in which case the generic arguments
        /// play no part.
        /// </summary>
        public StateTransition(Type t1, Type t2)
        {
            CurrentStateType = t1;
            NextStateType = t2;
        }
    }
}
