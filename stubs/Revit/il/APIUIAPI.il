// Stand-in for the Revit host (not the product): the internal UI assembly whose call-depth
// manager tells whether the host is running add-in code. Built with ilasm because C# cannot
// declare global functions.
.assembly extern mscorlib { .publickeytoken = (B7 7A 5C 56 19 34 E0 89) .ver 4:0:0:0 }
.assembly APIUIAPI { .ver 24:0:0:0 }
.module APIUIAPI.dll

.class public auto ansi sealed beforefieldinit APICallDepthManager extends [mscorlib]System.Object
{
  // How deep the current thread is in add-in calls; only the host's thread ever raises it.
  .field public static int32 Depth
  .custom instance void [mscorlib]System.ThreadStaticAttribute::.ctor() = (01 00 00 00)
  .field public static initonly class APICallDepthManager Instance

  .method private hidebysig specialname rtspecialname instance void .ctor() cil managed
  {
    ldarg.0
    call instance void [mscorlib]System.Object::.ctor()
    ret
  }

  .method private hidebysig specialname rtspecialname static void .cctor() cil managed
  {
    newobj instance void APICallDepthManager::.ctor()
    stsfld class APICallDepthManager APICallDepthManager::Instance
    ret
  }
}

.method assembly static object 'APICallDepthManager.singletonfactory'() cil managed
{
  ldsfld class APICallDepthManager APICallDepthManager::Instance
  ret
}

.method assembly static bool 'APICallDepthManager.isRevitInAPIMode'(object manager) cil managed
{
  ldsfld int32 APICallDepthManager::Depth
  ldc.i4.0
  cgt
  ret
}
