/*
 * Class-level marker attribute, at most one per class, that stores a Type given at construction
 * and exposes it read-only as ConcreteType.
 */
using System;

namespace Galvilix.Utility
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class ConcreteClassAttribute: Attribute
    {
        private Type _concreteType;
        public ConcreteClassAttribute(Type concreteType)
        {
            _concreteType = concreteType;
        }
        public Type ConcreteType
        {
            get { return _concreteType; }
        }
    }
}
