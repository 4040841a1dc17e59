// Plays the Oxygene compiler's part with the Cirrus stand-in in stubs/Cirrus.
namespace BranoMex.Oxygene.Aspects.Example
{
  using System;
  using BranoMex.Oxygene.Aspects.Monobjc;
  using BranoMex.Oxygene.Cirrus;
  using BranoMex.Oxygene.Cirrus.Values;

  public static class Program
  {
    /// <summary>
    /// Registers the type names the aspects look up, plus a Window class whose ancestor is
    /// Monobjc.Cocoa.NSObject, so that IsAssignableTo lets the Objective-C aspect accept it.
    /// </summary>
    public static void Main()
    {
      var lServices = new Services();
      lServices.AddType("Monobjc.ObjectiveCMessageAttribute", null);
      lServices.AddType("System.Boolean", null);
      lServices.AddType("System.Object", null);
      var lClass = lServices.AddType("Window", lServices.AddType("Monobjc.Cocoa.NSObject", null));
      var lGetter = new MethodDefinition(lServices, Visibility.Public);
      var lSetter = new MethodDefinition(lServices, Visibility.Private);
      var lCachedGetter = new MethodDefinition(lServices, Visibility.Public);

      var lTitle = new PropertyDefinition { Name = "Title", Owner = lClass, Type = lClass, ReadMethod = lGetter, WriteMethod = lSetter };
      // The interface pass runs before the implementation pass, each on its own attribute
      // instance, as the tests do.
      new ObjectiveCPropertyAttribute().HandleInterface(lServices, lTitle);
      new ObjectiveCPropertyAttribute().HandleImplementation(lServices, lTitle, lGetter, lSetter);
      // Size has no write method, which the cached aspect requires, and its read expression calls
      // ComputeSize on self.
      var lSize = new PropertyDefinition { Name = "Size", Owner = lClass, Type = lClass, ReadMethod = lCachedGetter,
        ReadExpression = new ProcValue(new SelfValue(), "ComputeSize", null, false) };
      new CachedAttribute().HandleImplementation(lServices, lSize, lCachedGetter, null);

      // Attributes[0] throws ArgumentOutOfRangeException if an aspect left either accessor without
      // attributes.
      Console.WriteLine("Title getter: [{0}]\nTitle setter: [{1}] {2}", lGetter.Attributes[0], lSetter.Attributes[0], lSetter.Body);
      Console.WriteLine("Size getter: {0}\n{1}", lCachedGetter.Body, String.Join("\n", lServices.Messages));
    }
  }
}
