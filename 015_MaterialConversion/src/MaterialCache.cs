/*
 * Keeps converted material bundles keyed by material id, plus a second map that groups the source
 * materials by name, and guards both with one lock. Initialize builds a bundle by runtime type,
 * from the record store or from textures read through the text store, and Store adds it to both
 * maps together. Subscribe rebuilds every bundle under a name, SelectItem removes one material
 * from both maps, and SetOption moves a name group by removing, renaming and re-registering each
 * member.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eltador.Sollavex.Plugin.Models;

namespace MaterialConversion{
public sealed class MaterialCache: IPluginSession,IMaterialRegistry{private readonly IRecordStore _recordStore;
private readonly ITextStore _textStore;
private readonly Logger _logger;
/// <summary>
/// Every id key here has its material in exactly one list of _materialsByName, which SelectItem
/// relies on.
/// </summary>
private readonly Dictionary<IValue, MaterialBundle> _materials=new Dictionary<IValue, MaterialBundle>();
private readonly Dictionary<string, List<MaterialBase>> _materialsByName=new Dictionary<string, List<MaterialBase>>();
private readonly object _sync=new object();
public MaterialCache(ITextStore textStore,IRecordStore recordStore,Logger logger){_textStore=textStore;
_recordStore=recordStore;
_logger=logger;            
}
internal IEnumerable<string> MaterialNames{get{lock(_sync)return _materialsByName.Keys.ToList();}}
public Dictionary<IValue, MaterialBundle> AllMaterials{get{return GetState();}}
/// <summary>
/// Emissive is tested before surface; any other type throws and nothing is stored.
/// </summary>
public void Initialize(MaterialBase material){lock(_sync){if(material as EmissiveResource!=null){
Register(material as EmissiveResource);
return;}if(material as SurfaceMaterial!=null){
Register(material as SurfaceMaterial);
return;}throw new ArgumentOutOfRangeException(EmbeddedStrings.ReadString(2732));
}}
/// <summary>
/// Each material under this name gets its bundle replaced while the name index stays as it is; an
/// unknown name is reported, not thrown, after the lock is released.
/// </summary>
public void Subscribe(string name,MaterialDefinition material){lock(_sync){if(_materialsByName.TryGetValue(name,out var entries)){
foreach(var entry in entries){
_materials[ToKey(entry)]=CreateMaterial(entry,material);}return;}}
ExceptionReporter.Report(_logger,EmbeddedStrings.ReadString(2749)+name);
}
/// <summary>
/// Removes the material from both maps. Without the IsSelected check, First would throw for an
/// unknown id.
/// </summary>
public void SelectItem(VgsId id){lock(_sync){var key=new IValue(id);
if(!IsSelected(id))return;
_materials.Remove(key);
var group=_materialsByName.First(pair=>pair.Value.Any(m=>IValue.AreEqual(ToKey(m),key)));
group.Value.RemoveAll(m=>IValue.AreEqual(ToKey(m),key));
// An emptied group is dropped so MaterialNames lists only names still in use.
if(group.Value.Count==0)_materialsByName.Remove(group.Key);
}}
public bool IsSelected(VgsId id){lock(_sync)return _materials.ContainsKey(new IValue(id));
}
public void Reset(){lock(_sync){
_materials.Clear();
_textStore.Flush();
_materialsByName.Clear();
}}
/// <summary>
/// The list is copied because SelectItem removes entries from it. The lock is re-entrant, so the
/// nested calls don't block. Two materials named "a" end up under "b", joining any list "b" already
/// has.
/// </summary>
public void SetOption(string oldName,string newName){lock(_sync){if(!_materialsByName.ContainsKey(oldName))return;foreach(var material in _materialsByName[oldName].ToList()){
SelectItem(material.Id);
Rename(material,newName);
Initialize(material);}}
}
/// <summary>
/// The attached material takes the same name as its surface.
/// </summary>
private static void Rename(MaterialBase material,string newName){material.Name=newName;
if(material as SurfaceMaterial!=null){var surface=material as SurfaceMaterial;if(surface.AttachedMaterial!=null){
surface.AttachedMaterial.Name=newName;}}
}
/// <summary>
/// Callers can change the returned copy without touching the cache.
/// </summary>
public Dictionary<IValue,MaterialBundle> GetState(){lock(_sync)return new Dictionary<IValue, MaterialBundle>(_materials);
}
private void Register(EmissiveResource material){
    var bundle = _recordStore.ReadRecord(material);
    Store(material, bundle);
}
private void Register(SurfaceMaterial material){
    MaterialBundle bundle;
    // With an attached material, its definition is built using the surface colour as tint;
    // otherwise the surface's own texture fields are read.
    if (material.AttachedMaterial != null){
    var tint = ColorMath.ToMediaColor(material.Color);
    var definition = _recordStore.CreateElement(material.AttachedMaterial, tint);
    bundle = CreateMaterial(material, definition);}else{bundle = CreateMaterial(material);}
    Store(material, bundle);
}
private void Store(MaterialBase material,MaterialBundle bundle){
// Add throws on a duplicate id before the name list is touched, so the two maps stay in step.
_materials.Add(ToKey(material),bundle);
if(!_materialsByName.TryGetValue(material.Name,out var list)){
list=new List<MaterialBase>();
_materialsByName.Add(material.Name,list);}
list.Add(material);}
/// <summary>
/// Each of the four texture slots is read with its own quality level before the record store
/// combines them.
/// </summary>
private MaterialBundle CreateMaterial(SurfaceMaterial material){var diffuse=_textStore.ReadWithFallback(material.Id,material.Name,material.Diffuse,ImageQuality.None);
var mask=_textStore.ReadWithFallback(material.Id,material.Name,material.Mask,ImageQuality.Low);
var bump=_textStore.ReadWithFallback(material.Id,material.Name,material.Bump,ImageQuality.High);
var reflection=_textStore.ReadWithFallback(material.Id,material.Name,material.Reflection,ImageQuality.Medium);
return _recordStore.CreateRecord(material,diffuse,mask,bump,reflection);}
private MaterialBundle CreateMaterial(MaterialBase material,MaterialDefinition definition){var diffuse=_textStore.Read(material.Id,material.Name,definition.DiffuseTexture,ImageQuality.None);
var mask=_textStore.Read(material.Id,material.Name,definition.MaskTexture,ImageQuality.Low);
var bump=_textStore.Read(material.Id,material.Name,definition.BumpTexture,ImageQuality.High);
var roughness=_textStore.Read(material.Id,material.Name,definition.RoughnessTexture,ImageQuality.Medium);
return _recordStore.CreateBundleWithTint(definition,material.Color,diffuse,mask,bump,roughness);
}
private static IValue ToKey(MaterialBase material){return new IValue(material.Id);}
/// <summary>
/// Writes go only through Initialize, Subscribe and SelectItem; these interface members throw.
/// </summary>
public void Add(IValue key,MaterialBundle material){throw new NotSupportedException();
}
public void Remove(IValue key){throw new NotSupportedException();
}
public void ReplaceAll(Dictionary<IValue, MaterialBundle> materials){throw new NotSupportedException();
}}}
