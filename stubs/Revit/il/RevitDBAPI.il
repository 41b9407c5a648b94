// Stand-in for the Revit host (not the product): the internal database assembly that
// RevitContext.Init reflects on. Built with ilasm because C# cannot declare global functions.
.assembly extern mscorlib { .publickeytoken = (B7 7A 5C 56 19 34 E0 89) .ver 4:0:0:0 }
.assembly RevitDBAPI { .ver 24:0:0:0 }
.module RevitDBAPI.dll

// The running session, handed out as the host's native application object.
.method assembly static object 'RevitApplication.getApplication_'() cil managed
{
  ldsfld object Autodesk.Revit.Proxy.ApplicationServices.ApplicationProxy::Current
  ret
}

.class public auto ansi beforefieldinit Autodesk.Revit.Proxy.ApplicationServices.ApplicationProxy extends [mscorlib]System.Object
{
  // Set by the stand-in session when it starts.
  .field public static object Current
  .field public initonly object Native

  .method assembly hidebysig specialname rtspecialname instance void .ctor(object session) cil managed
  {
    ldarg.0
    call instance void [mscorlib]System.Object::.ctor()
    ldarg.0
    ldarg.1
    stfld object Autodesk.Revit.Proxy.ApplicationServices.ApplicationProxy::Native
    ret
  }
}
