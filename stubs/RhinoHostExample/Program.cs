// Host example standing in for Rhino: loads the Eltador Rhino plug-in, opens a document with a box (brep),
// a mesh, a material, a light and a named view, runs the command named on the command line, and lets
// Rhino go idle for the seconds given (5 unless told) so the plug-in's queued work and live updates run.
using System;
using System.IO;
using System.Linq;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.PlugIns;
using Rhino.Render;

string command = args.Length > 0 ? args[0] : "EltadorEnableOrDisableLiveUpdatesCommand";
int seconds = args.Length > 1 ? int.Parse(args[1]) : 5;
string plugInPath = args.Length > 2 ? args[2] : FindPlugIn();

RhinoApp.Version = new Version(8, 0);
if (!PlugIn.LoadPlugIn(plugInPath, out Guid plugInId))
{
    return 1;
}

var doc = RhinoDoc.CreateHeadless(Path.Combine(Path.GetTempPath(), "RhinoHostExample", "House.3dm"));
doc.ModelUnitSystem = UnitSystem.Millimeters;

var renderMaterial = new RenderMaterial { Name = "Brick", DiffuseColor = System.Drawing.Color.FromArgb(180, 80, 60) };
doc.RenderMaterials.Add(renderMaterial);
int materialIndex = doc.Materials.Add(new Material { Name = "Brick", RenderMaterial = renderMaterial });

var attributes = new ObjectAttributes { MaterialIndex = materialIndex, MaterialSource = ObjectMaterialSource.MaterialFromObject };
var box = doc.Objects.AddBrep(Brep.CreateFromBox(new BoundingBox(new Point3d(0, 0, 0), new Point3d(4000, 3000, 2500))), attributes);
doc.Objects.AddMesh(Mesh.CreateFromBrep(Brep.CreateFromBox(new BoundingBox(new Point3d(5000, 0, 0), new Point3d(6000, 1000, 800))), MeshingParameters.Default)[0]);
doc.Lights.Add(new Light { LightStyle = LightStyle.WorldPoint, Location = new Point3d(2000, 1500, 3000), Intensity = 0.5 });
var viewport = doc.Views.ActiveView.ActiveViewport;
viewport.SetCameraLocations(new Point3d(2000, 1500, 1000), new Point3d(-6000, -8000, 4000));
doc.NamedViews.Add("Front", viewport);

Console.WriteLine($"Document {doc.Name}: {doc.Objects.Count()} objects, {doc.Materials.Count} material, {doc.Lights.Count} light, {doc.NamedViews.Count} named view");

// Rhino keeps its material preview pictures in a cache folder of its own; the host makes one to delete.
if (command == "EltadorDeletePreviewPicturesCommand")
{
    string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify);
    Directory.CreateDirectory(Path.Combine(localAppData, "McNeel", "Rhinoceros", "8.0", "Preview$Cache$", "Brick"));
}

// Rhino's message loop runs while the plug-in's renderer starts (its connection reports the renderer side started).
dynamic plugIn = PlugIn.Find(plugInId);
dynamic license = plugIn.Cad.License;
GoIdle(() => plugIn.Connection.IsCompleted, 120);
Console.WriteLine(plugIn.Connection.IsCompletedSuccessfully
    ? $"Renderer side started: start available = {license.LicenseState?.IsFeatureStartEltadorAvailable}"
    : "The renderer side did not start.");

// The material editor asks which object's material to edit: the user picks the brick box.
if (command == "EltadorOpenMaterialEditorCommand")
{
    Rhino.Input.RhinoGet.PendingObjectPicks.Enqueue(box);
}

bool ok = RhinoApp.RunScript(command, echo: true);
// Rhino goes idle while the renderer side answers: the start stops at the licence check, whose dialog (like the
// windows that the other commands open) stays on the renderer side until Rhino closes.
GoIdle(() => false, seconds);
Console.WriteLine($"Licence state: start available = {license.LicenseState?.IsFeatureStartEltadorAvailable}");

Console.WriteLine($"{command}: {(ok ? "Success" : "Failure")}");
PlugIn.ShutdownAll();
return ok ? 0 : 2;

static void GoIdle(Func<bool> until, int seconds)
{
    for (var end = DateTime.Now.AddSeconds(seconds); !until() && DateTime.Now < end;)
    {
        RhinoApp.RaiseIdle();
        System.Threading.Thread.Sleep(10);
    }
}

// The plug-in's output folder, built with the same configuration as this example.
static string FindPlugIn()
{
    var baseDirectory = new DirectoryInfo(AppContext.BaseDirectory);
    string configuration = baseDirectory.Parent!.Name;
    var repo = baseDirectory;
    while (repo != null && !Directory.Exists(Path.Combine(repo.FullName, "Eltador.Rhino.Plugin")))
    {
        repo = repo.Parent;
    }

    return Path.Combine(repo!.FullName, "Eltador.Rhino.Plugin", "bin", configuration, "net10.0-windows", "Eltador.Rhino.Plugin.dll");
}
