// Stand-in for the Oxygene compiler's Cirrus API: what the aspects call, on a plain in-memory model.
namespace BranoMex.Oxygene.Cirrus
{
  using System;
  using System.Collections.Generic;
  using BranoMex.Oxygene.Cirrus.Statements;
  using BranoMex.Oxygene.Cirrus.Values;

  public enum Visibility { Private, Public }

  public class CirrusException : Exception { public CirrusException(string aMessage) : base(aMessage) { } }

  public interface IPropertyInterfaceDecorator { void HandleInterface(IServices Services, IPropertyDefinition aProperty); }

  public interface IPropertyImplementationDecorator
  { void HandleImplementation(IServices Services, IPropertyDefinition aProperty, IMethodDefinition aRead, IMethodDefinition aWrite); }

  public interface IServices
  {
    ITypeReference GetType(string aName);
    ITypeReference FindType(string aName);
    void EmitError(object aPosition, string aMessage);
    void EmitWarning(string aMessage);
    void EmitWarning(object aPosition, string aMessage);
  }

  public interface ITypeReference { bool IsAssignableTo(ITypeReference aType); }

  public interface IProperty { string Name { get; } TypeDefinition Owner { get; } }

  public interface IPropertyDefinition : IProperty
  {
    ITypeReference Type { get; }
    bool Static { get; }
    bool ImplicitField { get; }
    Value ReadExpression { get; }
    IMethodDefinition ReadMethod { get; }
    IMethodDefinition WriteMethod { get; }
  }

  public interface IMethodDefinition
  {
    Visibility Visibility { get; set; }
    Statement Body { get; set; }
    CustomAttribute AddAttribute();
    ITypeReference GetContextType(string aName);
  }

  public class Services : IServices
  {
    private Dictionary<string, ITypeReference> fTypes = new Dictionary<string, ITypeReference>();
    public List<string> Messages = new List<string>();

    public TypeDefinition AddType(string aName, ITypeReference aAncestor)
    {
      var lType = new TypeDefinition { Name = aName, Ancestor = aAncestor };
      fTypes[aName] = lType;
      return lType;
    }

    public ITypeReference GetType(string aName) { return fTypes.GetValueOrDefault(aName); }
    public ITypeReference FindType(string aName) { return GetType(aName); }
    /// <summary>
    /// EmitError and the positioned EmitWarning below drop aPosition and keep only the text, unlike
    /// Cirrus, where the message is reported at that source position.
    /// </summary>
    public void EmitError(object aPosition, string aMessage) { Messages.Add("error: " + aMessage); }
    public void EmitWarning(string aMessage) { Messages.Add("warning: " + aMessage); }
    public void EmitWarning(object aPosition, string aMessage) { EmitWarning(aMessage); }
  }

  public class TypeDefinition : ITypeReference
  {
    public ITypeReference Ancestor;
    public List<FieldDefinition> Fields = new List<FieldDefinition>();

    public string Name { get; set; }
    public ITypeReference GetSelfType() { return this; }
    public override string ToString() { return Name; }

    public bool IsAssignableTo(ITypeReference aType) { return aType == this || (Ancestor != null && Ancestor.IsAssignableTo(aType)); }

    public FieldDefinition AddField(string aName, ITypeReference aType, bool aStatic)
    {
      // The aType argument is ignored here, so the field records no type, unlike Cirrus, where the
      // added field has that type.
      Fields.Add(new FieldDefinition { Name = aName, Static = aStatic });
      return Fields[Fields.Count - 1];
    }
  }

  public class FieldDefinition
  {
    public string Name;
    public bool Static;
    public bool Volatile;
    public override string ToString() { return Name; }
  }

  public class CustomAttribute
  {
    public ITypeReference Type;
    public List<object> Parameters = new List<object>();
    public void AddParameter(object aValue) { Parameters.Add(aValue); }
    public override string ToString() { return String.Format("{0}({1})", Type, String.Join(", ", Parameters)); }
  }

  public class MethodDefinition : IMethodDefinition
  {
    private IServices fServices;
    public List<CustomAttribute> Attributes = new List<CustomAttribute>();

    public MethodDefinition(IServices aServices, Visibility aVisibility)
    {
      fServices = aServices;
      Visibility = aVisibility;
      Body = new PlaceHolderStatement();
    }

    public Visibility Visibility { get; set; }
    public Statement Body { get; set; }
    public ITypeReference GetContextType(string aName) { return fServices.FindType(aName); }

    public CustomAttribute AddAttribute()
    {
      Attributes.Add(new CustomAttribute());
      return Attributes[Attributes.Count - 1];
    }
  }

  public class PropertyDefinition : IPropertyDefinition
  {
    public string Name { get; set; }
    public TypeDefinition Owner { get; set; }
    public ITypeReference Type { get; set; }
    public bool Static { get; set; }
    public bool ImplicitField { get; set; }
    public Value ReadExpression { get; set; }
    public IMethodDefinition ReadMethod { get; set; }
    public IMethodDefinition WriteMethod { get; set; }
  }

  public abstract class Node
  {
    private object[] fParts;
    protected Node(params object[] aParts) { fParts = aParts; }

    public override string ToString()
    {
      return String.Format("{0}({1})", GetType().Name, String.Join(", ", Texts(fParts)));
    }

    private static IEnumerable<string> Texts(object[] aParts)
    {
      foreach (var lPart in aParts)
        foreach (var lItem in lPart as object[] ?? new[] { lPart })
          yield return lItem == null ? "null" : lItem.ToString();
    }
  }
}

namespace BranoMex.Oxygene.Cirrus.Values
{
  public enum UnaryOperator { Not }

  public abstract class Value : Node { protected Value(params object[] aParts) : base(aParts) { } }
  public class SelfValue : Value { }
  public class DataValue : Value { public DataValue(ITypeReference aType, object aValue) : base(aType, aValue) { } }
  public class FieldValue : Value { public FieldValue(Value aSelf, FieldDefinition aField) : base(aSelf, aField) { } }
  public class StaticValue : Value { public StaticValue(ITypeReference aType, FieldDefinition aField) : base(aType, aField) { } }
  public class TypeOfValue : Value { public TypeOfValue(ITypeReference aType) : base(aType) { } }
  public class UnaryValue : Value { public UnaryValue(Value aValue, UnaryOperator aOperator, ITypeReference aType) : base(aOperator, aValue) { } }
  public class ProcValue : Value
  {
    public ProcValue(Value aSelf, string aName, object aTypeParameters, bool aNilSafe, params object[] aArguments) : base(aSelf, aName, aTypeParameters, aNilSafe, aArguments) { }
  }
}

namespace BranoMex.Oxygene.Cirrus.Statements
{
  using BranoMex.Oxygene.Cirrus.Values;

  public abstract class Statement : Node { protected Statement(params object[] aParts) : base(aParts) { } }
  public class PlaceHolderStatement : Statement { }
  public class BeginStatement : Statement { public BeginStatement(params Statement[] aStatements) : base(aStatements) { } }
  public class AssignmentStatement : Statement
  {
    public AssignmentStatement(Value aValue) : base(aValue) { }
    public AssignmentStatement(Value aTarget, Value aValue) : base(aTarget, aValue) { }
  }

  public class IfStatement : Statement { public IfStatement(Value aCondition, Statement aThen, Statement aElse) : base(aCondition, aThen, aElse) { } }
  public class LockingStatement : Statement { public LockingStatement(Value aLock, Statement aBody, object aPosition, ITypeReference aType) : base(aLock, aBody, aPosition, aType) { } }
  public class ExitStatement : Statement { public ExitStatement(Value aValue) : base(aValue) { } }
}
