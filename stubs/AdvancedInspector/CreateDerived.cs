// Stand-in for the AdvancedInspector Unity editor library: the attribute only marks the field.
using System;

namespace AdvancedInspector {
  [AttributeUsage(AttributeTargets.Field)]
  public class CreateDerivedAttribute : Attribute { }
}
