/*
 * xUnit tests that run the Objective-C property and cached aspects against the in-memory Cirrus
 * model and check the attributes, method bodies, fields and messages those aspects leave behind.
 * The constructor registers the type names the aspects look up and a Window class that descends
 * from Monobjc.Cocoa.NSObject. Property builds a Title property from the current getter field and
 * a given setter. Where a test uses both, it calls HandleInterface before HandleImplementation,
 * then compares the ToString text of the produced nodes, whose format comes from Node.
 */
namespace BranoMex.Oxygene.Aspects.Tests
{
  using System;
  using BranoMex.Oxygene.Aspects.Monobjc;
  using BranoMex.Oxygene.Cirrus;
  using BranoMex.Oxygene.Cirrus.Values;
  using Xunit;

  public class AspectTests
  {
    private Services fServices = new Services();
    private TypeDefinition fClass;
    private MethodDefinition fGetter;
    private MethodDefinition fSetter;

    /// <summary>
    /// xUnit creates a fresh instance for each test, so every test starts with its own Services and
    /// an empty message list; the getter starts out public and the setter private.
    /// </summary>
    public AspectTests()
    {
      fServices.AddType("Monobjc.ObjectiveCMessageAttribute", null);
      fServices.AddType("System.Boolean", null);
      fServices.AddType("System.Object", null);
      fClass = fServices.AddType("Window", fServices.AddType("Monobjc.Cocoa.NSObject", null));
      fGetter = new MethodDefinition(fServices, Visibility.Public);
      fSetter = new MethodDefinition(fServices, Visibility.Private);
    }

    /// <summary>
    /// Reads fGetter at call time, so a test that reassigns or nulls fGetter changes the read
    /// method of properties built afterwards.
    /// </summary>
    private PropertyDefinition Property(MethodDefinition aSetter)
    {
      return new PropertyDefinition { Name = "Title", Owner = fClass, Type = fClass, ReadMethod = fGetter, WriteMethod = aSetter };
    }

    [Fact]
    public void ObjectiveCPropertyPublishesAccessorsAndNotifiesChanges()
    {
      // A private getter is expected to come out public with a promotion warning, just as the
      // private setter does.
      fGetter.Visibility = Visibility.Private;
      var lProperty = Property(fSetter);
      // The name given here replaces Title in the selectors: Caption becomes caption for the
      // getter and setCaption: for the setter.
      var lAttribute = new ObjectiveCPropertyAttribute("Caption");
      lAttribute.HandleInterface(fServices, lProperty);
      lAttribute.HandleImplementation(fServices, lProperty, fGetter, fSetter);

      Assert.Equal("Monobjc.ObjectiveCMessageAttribute(caption)", fGetter.Attributes[0].ToString());
      Assert.Equal("Monobjc.ObjectiveCMessageAttribute(setCaption:)", fSetter.Attributes[0].ToString());
      Assert.True(fGetter.Visibility == Visibility.Public && fSetter.Visibility == Visibility.Public);
      Assert.Equal(new[] { "warning: Getter for property \"Caption\" is not public. Promoting.",
        "warning: Setter for property \"Caption\" is not public. Promoting." }, fServices.Messages);
      // The original placeholder body is expected to stay in the middle, between the will-change
      // and did-change calls on self with the key caption.
      Assert.Equal("BeginStatement(AssignmentStatement(ProcValue(SelfValue(), WillChangeValueForKey, null, False, caption)), PlaceHolderStatement(), "
        + "AssignmentStatement(ProcValue(SelfValue(), DidChangeValueForKey, null, False, caption)))", fSetter.Body.ToString());
    }

    [Fact]
    public void ObjectiveCPropertyPublishesALoneAccessorUnderItsOwnName()
    {
      // With no setter, only the getter is published. Nulling fGetter before the second property
      // leaves that property with only a setter, whose selector must still be built from Title.
      new ObjectiveCPropertyAttribute().HandleInterface(fServices, Property(null));
      fGetter = null;
      new ObjectiveCPropertyAttribute().HandleInterface(fServices, Property(fSetter));

      Assert.Equal("Monobjc.ObjectiveCMessageAttribute(setTitle:)", fSetter.Attributes[0].ToString());
    }

    [Fact]
    public void ObjectiveCPropertyRefusesClassesOutsideNSObject()
    {
      // These Services have no registered types, so the NSObject lookup fails and the error lands
      // here, not in fServices.
      var lServices = new Services();
      var lAttribute = new ObjectiveCPropertyAttribute();
      lAttribute.HandleInterface(lServices, Property(fSetter));
      // Plain has no ancestor, so IsAssignableTo cannot reach NSObject. The interface pass reports
      // this, and the implementation pass must leave the setter with no attributes and its
      // placeholder body.
      fClass = fServices.AddType("Plain", null);
      var lProperty = Property(fSetter);
      lAttribute.HandleInterface(fServices, lProperty);
      lAttribute.HandleImplementation(fServices, lProperty, fGetter, fSetter);

      Assert.Equal(new[] { "error: Cannot find NSObject" }, lServices.Messages);
      Assert.Equal(new[] { "error: Cannot publish property \"Title\", as class \"Plain\" does not descend from NSObject." }, fServices.Messages);
      Assert.Empty(fSetter.Attributes);
      Assert.Equal("PlaceHolderStatement()", fSetter.Body.ToString());
    }

    /// <summary>
    /// Runs once for an instance property and once for a static one; the static case is expected to
    /// reach the fields through the Window type and to lock on typeof(Window) instead of self.
    /// </summary>
    [Theory]
    [InlineData(false, "FieldValue(SelfValue(), ", "SelfValue()")]
    [InlineData(true, "StaticValue(Window, ", "TypeOfValue(Window)")]
    public void CachedComputesTheValueOnceUnderALock(bool aStatic, string aField, string aLock)
    {
      var lProperty = Property(null);
      lProperty.Static = aStatic;
      lProperty.ReadExpression = new SelfValue();
      new CachedAttribute().HandleImplementation(fServices, lProperty, fGetter, null);

      // The expected body checks the set flag, locks, checks the flag again, stores the read
      // expression in the cache field, sets the flag to true, and then exits with the cache. Each
      // {0} ends in a comma and a space because FieldValue and StaticValue print two parts, and
      // the field prints its bare name before the closing parenthesis.
      Assert.Equal(String.Format("BeginStatement(IfStatement(UnaryValue(Not, {0}@p_Titleset)), BeginStatement(BeginStatement(LockingStatement({1}, "
        + "BeginStatement(BeginStatement(IfStatement(UnaryValue(Not, {0}@p_Titleset)), BeginStatement(BeginStatement(AssignmentStatement({0}@p_Titlecache), "
        + "SelfValue()), AssignmentStatement({0}@p_Titleset), DataValue(System.Boolean, True)))), null))), null, System.Object))), null), "
        + "ExitStatement({0}@p_Titlecache)))", aField, aLock), fGetter.Body.ToString());
      // Only the second field added to Window is checked for being volatile.
      Assert.True(fClass.Fields[1].Volatile);
      // The right side is true only when both fields are static, so the instance case requires
      // only that the two are not both static.
      Assert.Equal(aStatic, fClass.Fields[0].Static && fClass.Fields[1].Static);
    }

    [Fact]
    public void CachedRefusesImplicitFieldsMissingReadExpressionsAndWriteMembers()
    {
      // One CachedAttribute and one property are reused across three calls, with one condition
      // changed each time.
      var lProperty = Property(null);
      var lCached = new CachedAttribute();
      lProperty.ImplicitField = true;
      // An implicit field gives a warning, not an exception.
      lCached.HandleImplementation(fServices, lProperty, fGetter, null);
      lProperty.ImplicitField = false;
      var lNoRead = Assert.Throws<CirrusException>(() => lCached.HandleImplementation(fServices, lProperty, fGetter, null));
      lProperty.ReadExpression = new SelfValue();
      var lWrite = Assert.Throws<CirrusException>(() => lCached.HandleImplementation(fServices, lProperty, fGetter, fSetter));

      // Only the warning is recorded, so neither exception adds a message, and none of the three
      // calls replaces the getter's placeholder body.
      Assert.Equal(new[] { "warning: A cached property cannot have an implicit field." }, fServices.Messages);
      Assert.Equal("PlaceHolderStatement()", fGetter.Body.ToString());
      Assert.Equal("A cached property needs a read expression.", lNoRead.Message);
      Assert.Equal("A cached property cannot have a write member.", lWrite.Message);
    }
  }
}
