/*
 * Attribute that can be placed once on a class or method and carries one read-only flag,
 * NeedLoginSession, fixed when it is constructed; the parameterless constructor sets the flag to
 * true.
 */
using System;

namespace Zenlanix.ServiceModel
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
    public class ForesightServiceModelAttribute : Attribute
    {
        // Fields...
        public bool NeedLoginSession { get; private set; }

        // Constructors...
        public ForesightServiceModelAttribute(bool needloginsession)
        {
            NeedLoginSession = needloginsession;
        }

        #region Multiple constructors
        public ForesightServiceModelAttribute()
            : this(true) { }
        #endregion
    }
}
