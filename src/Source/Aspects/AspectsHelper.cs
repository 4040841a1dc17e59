/*
 * Replaces a method's body with the statement a callback builds from the services and that same
 * method.
 */
namespace BranoMex.Oxygene.Aspects
{
  using System;
  using BranoMex.Oxygene.Cirrus;
  using BranoMex.Oxygene.Cirrus.Statements;

  public static class AspectsHelper
  {
    public static void SetBody(IMethodDefinition aMethod, IServices Services, Func<IServices, IMethodDefinition, Statement> aBody)
    {
      aMethod.Body = aBody(Services, aMethod);
    }
  }
}
