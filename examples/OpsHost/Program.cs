// The start: does Simphony Ops' part for one batch-file call, on the stand-in workstation (stubs/Simphony).
//   OpsHost /o EOSS2.Application /m METHOD /args:"..." [/check:N]
// /check:N first picks up check N, as the operator would in Ops.
using System;
using System.Linq;
using EOSS2;
using Micros.Ops;
using Micros.PosCore.Extensibility;

// Unknown switches are skipped; a /check value that is not a number makes int.Parse throw.
string objectName = null, methodName = null, methodArgs = string.Empty;
int checkNumber = 0;
for (int i = 0; i < args.Length; i++)
{
    if (args[i] == "/o" && i + 1 < args.Length)
        objectName = args[++i];
    else if (args[i] == "/m" && i + 1 < args.Length)
        methodName = args[++i];
    else if (args[i].StartsWith("/args:"))
        methodArgs = args[i].Substring("/args:".Length);
    else if (args[i].StartsWith("/check:"))
        checkNumber = int.Parse(args[i].Substring("/check:".Length));
}

var workstation = OpsContext.Load();
// /check:0 or no /check means no pick-up; a failed pick-up exits 1 before the extension is
// created.
if (checkNumber != 0 && !workstation.PickUp(checkNumber))
{
    return 1;
}
var factory = new ApplicationFactory();
var app = factory.Create(workstation);
var type = app.GetType();
// Only methods marked ExtensibilityMethod can be called; with overloads, the first by that name
// wins.
var method = type.GetMethods().FirstOrDefault(m => m.Name == methodName && m.IsDefined(typeof(ExtensibilityMethodAttribute), false));
if (type.FullName != objectName)
    Console.Error.WriteLine("Unknown object '{0}': the extension creates {1}", objectName, type.FullName);
else if (method == null)
    Console.Error.WriteLine("Unknown method '{0}' on {1}", methodName, objectName);
else
    method.Invoke(app, new object[] { methodArgs });
// Runs after every outcome, including an unknown object or method.
factory.Destroy(app);
return type.FullName == objectName && method != null ? 0 : 1;
