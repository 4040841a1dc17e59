/*
 * Turns a read-only property into a lazily computed cached value. It adds a cache field and a
 * volatile flag field to the owner, both static when the property is static. It then replaces the
 * getter with double-checked locking around evaluating the read expression into the cache. The
 * getter always returns the cache field.
 */
namespace BranoMex.Oxygene.Aspects
{
  using System;
  using System.Threading;
  using BranoMex.Oxygene.Aspects.Properties;
  using BranoMex.Oxygene.Cirrus;
  using BranoMex.Oxygene.Cirrus.Statements;
  using BranoMex.Oxygene.Cirrus.Values;

  [AttributeUsage(AttributeTargets.Property)]
  public class CachedAttribute : Attribute, IPropertyImplementationDecorator
  {
    public void HandleImplementation(IServices Services, IPropertyDefinition aProperty, IMethodDefinition aRead, IMethodDefinition aWrite)
    {
      // A property backed by an implicit field only gets a warning and is left uncached.
      if (aProperty.ImplicitField)
      {
        Services.EmitWarning(Resources.CachedProperty_HasImplicitField);
        return;
      }

      var lValue = aProperty.ReadExpression;
      // A property without a resolved type is skipped silently. A missing read expression, a
      // missing getter, or any setter raises CirrusException.
      if (aProperty.Type == null)
        return;

      if (lValue == null)
        throw new CirrusException(Resources.CachedProperty_NoReadValue);

      if (aRead == null)
        throw new CirrusException(Resources.CachedProperty_NoReadValue);
      if (aWrite != null)
        throw new CirrusException(Resources.CachedProperty_CannotHaveWriteMember);

      // The field name joins a prefix, the property name and a suffix, so a property Total gets
      // @p_Totalcache and @p_Totalset.
      var lCacheField = aProperty.Owner.AddField("@p_" + aProperty.Name + "cache", aProperty.Type, aProperty.Static);
      Value lField;
      if (!aProperty.Static)
        lField = new FieldValue(new SelfValue(), lCacheField);
      else
        lField = new StaticValue(aProperty.Owner.GetSelfType(), lCacheField);

      var lFieldSet = aProperty.Owner.AddField("@p_" + aProperty.Name + "set", Services.FindType("System.Boolean"), aProperty.Static);
      // Volatile, so the unlocked first check sees the flag written inside the lock.
      lFieldSet.Volatile = true;
      Value lFieldSetValue;
      if (!aProperty.Static)
        lFieldSetValue = new FieldValue(new SelfValue(), lFieldSet);
      else
        lFieldSetValue = new StaticValue(aProperty.Owner.GetSelfType(), lFieldSet);

      var lAssignment = new AssignmentStatement(lField, lValue);
      Value lLockValue;
      // Static properties lock on the owner's type object, and instance properties lock on the
      // instance.
      if (aProperty.Static)
        lLockValue = new TypeOfValue(aProperty.Owner.GetSelfType());
      else
        lLockValue = new SelfValue();

      AspectsHelper.SetBody(aRead, Services, delegate (IServices aContext, IMethodDefinition aMethod)
        {
          // The outer flag check skips the lock once the value is cached. The inner check stops a
          // thread that waited on the lock from evaluating again. The flag is set only after the
          // cache has been assigned.
          return new BeginStatement(
            new IfStatement(new UnaryValue(lFieldSetValue, UnaryOperator.Not, aMethod.GetContextType("System.Boolean")),
              new BeginStatement(
                new BeginStatement(
                  new LockingStatement(
                    lLockValue,
                    new BeginStatement(
                      new BeginStatement(
                        new IfStatement(new UnaryValue(lFieldSetValue, UnaryOperator.Not, aMethod.GetContextType("System.Boolean")),
                          new BeginStatement(
                            new BeginStatement(
                              lAssignment,
                              new AssignmentStatement(lFieldSetValue, new DataValue(aMethod.GetContextType("System.Boolean"), true))
                            )
                          ),
                          null
                        )
                      )
                    ),
                    null, aMethod.GetContextType("System.Object")
                  )
                )
              ),
              null
            ),
            new ExitStatement(lField)
          );
        }
      );
    }
  }
}
