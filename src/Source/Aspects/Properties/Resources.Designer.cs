namespace BranoMex.Oxygene.Aspects.Properties
{
  using System.CodeDom.Compiler;
  using System.ComponentModel;
  using System.Diagnostics;
  using System.Diagnostics.CodeAnalysis;
  using System.Globalization;
  using System.Resources;

  [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
  [DebuggerNonUserCode]
  internal class Resources
  {
    private static ResourceManager resourceMan;

    private static CultureInfo resourceCulture;

    [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    internal Resources()
    {
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    internal static ResourceManager ResourceManager
    {
      get
      {
        if (object.ReferenceEquals(resourceMan, null))
        {
          ResourceManager temp = new ResourceManager("BranoMex.Oxygene.Aspects.Properties.Resources", typeof(Resources).Assembly);
          resourceMan = temp;
        }
        return resourceMan;
      }
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    internal static CultureInfo Culture
    {
      get { return resourceCulture; }
      set { resourceCulture = value; }
    }

    internal static string CachedProperty_CannotHaveWriteMember
    {
      get { return ResourceManager.GetString("CachedProperty_CannotHaveWriteMember", resourceCulture); }
    }

    internal static string CachedProperty_HasImplicitField
    {
      get { return ResourceManager.GetString("CachedProperty_HasImplicitField", resourceCulture); }
    }

    internal static string CachedProperty_NoReadValue
    {
      get { return ResourceManager.GetString("CachedProperty_NoReadValue", resourceCulture); }
    }
  }
}
