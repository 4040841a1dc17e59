/*
 * Exposes a property to Objective-C through Monobjc. The interface pass checks that the owner
 * descends from NSObject, makes the getter and setter public, and tags them with
 * ObjectiveCMessageAttribute carrying key-value selector names. The implementation pass repeats
 * the owner check without its message and wraps the setter in key-value change notifications. Both
 * passes derive names the same way.
 */
namespace BranoMex.Oxygene.Aspects.Monobjc
{
  using System;
  using BranoMex.Oxygene.Cirrus;
  using BranoMex.Oxygene.Cirrus.Values;
  using BranoMex.Oxygene.Cirrus.Statements;

  public class ObjectiveCPropertyAttribute : Attribute, IPropertyImplementationDecorator, IPropertyInterfaceDecorator
  {
    /// <summary>
    /// Optional Objective-C name. When it is null, both handlers fall back to the property name.
    /// </summary>
    private string fName;

    /// <summary>
    /// Returns false so callers make no changes. Failing to resolve NSObject is always reported,
    /// but an owner outside NSObject is reported only when aEmitMessage is set.
    /// </summary>
    private bool CheckOwner(IServices Services, IProperty aProperty, bool aEmitMessage)
    {
      ITypeReference lNSObject = Services.GetType("Monobjc.Cocoa.NSObject");
      if (lNSObject == null)
      {
        Services.EmitError(null, "Cannot find NSObject");
        return false;
      }

      if (!aProperty.Owner.IsAssignableTo(lNSObject))
      {
        if (aEmitMessage)
          Services.EmitError(null, String.Format("Cannot publish property \"{0}\", as class \"{1}\" does not descend from NSObject.", aProperty.Name, aProperty.Owner.Name));
        return false;
      }
      return true;
    }

    public ObjectiveCPropertyAttribute()
    {
    }

    public ObjectiveCPropertyAttribute(string aName)
    {
      fName = aName;
    }

    public void HandleInterface(IServices Services, IPropertyDefinition aProperty)
    {
      if (!CheckOwner(Services, aProperty, true))
        return;

      // The first character is split from the rest, so the chosen name must be non-empty. For
      // "Title", the getter selector is "title" and the setter selector is "setTitle:".
      var lName = fName ?? aProperty.Name;
      var lFirst = lName[0];
      var lOthers = lName.Substring(1);

      var lReadName = lFirst.ToString().ToLower() + lOthers;
      var lWriteName = "set" + lFirst.ToString().ToUpper() + lOthers + ":";

      var lGetter = aProperty.ReadMethod;
      if (lGetter != null)
      {
        // A non-public accessor is forced public, with a warning, before the attribute is
        // attached.
        if (lGetter.Visibility != Visibility.Public)
        {
          Services.EmitWarning(String.Format("Getter for property \"{0}\" is not public. Promoting.", lName));
          lGetter.Visibility = Visibility.Public;
        }
        var lAttribute = lGetter.AddAttribute();
        lAttribute.Type = Services.GetType("Monobjc.ObjectiveCMessageAttribute");
        lAttribute.AddParameter(lReadName);
      }

      var lSetter = aProperty.WriteMethod;
      if (lSetter != null)
      {
        if (lSetter.Visibility != Visibility.Public)
        {
          Services.EmitWarning(null, String.Format("Setter for property \"{0}\" is not public. Promoting.", lName));
          lSetter.Visibility = Visibility.Public;
        }
        var lAttribute = lSetter.AddAttribute();
        lAttribute.Type = Services.GetType("Monobjc.ObjectiveCMessageAttribute");
        lAttribute.AddParameter(lWriteName);
      }
    }

    public void HandleImplementation(IServices Services, IPropertyDefinition aProperty, IMethodDefinition aRead, IMethodDefinition aWrite)
    {
      // An owner outside NSObject is skipped here without a message, but a failed NSObject lookup
      // is still reported.
      if (!CheckOwner(Services, aProperty, false))
        return;

      var lName = fName ?? aProperty.Name;
      var lFirst = lName[0];
      var lOthers = lName.Substring(1);

      var lReadName = lFirst.ToString().ToLower() + lOthers;

      var lSetter = aProperty.WriteMethod;
      if (lSetter != null)
      {
        // The setter body becomes WillChangeValueForKey, then the placeholder, then
        // DidChangeValueForKey. Both calls use the lower-cased read name as the key.
        AspectsHelper.SetBody(lSetter, Services, delegate (IServices aContext, IMethodDefinition aMethod)
          {
            return new BeginStatement(
              new AssignmentStatement(new ProcValue(new SelfValue(), "WillChangeValueForKey", null, false, lReadName)),
              new PlaceHolderStatement(), 
              new AssignmentStatement(new ProcValue(new SelfValue(), "DidChangeValueForKey", null, false, lReadName)));
          }
        );
      }
    }
  }
}
