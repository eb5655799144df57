/*
 * Property attribute with no data, allowed only on fields.
 */
using System;
using UnityEngine;

namespace Uurnog {
    [AttributeUsage(AttributeTargets.Field, Inherited = true)]
    public class EnumFlagAttribute : PropertyAttribute {
        public EnumFlagAttribute() {}
    }
}
