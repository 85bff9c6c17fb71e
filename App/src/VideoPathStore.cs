/*
 * Keeps named video paths, each a name mapped to a file path, in an Extensible Storage entity on
 * one DataStorage element of the active document. The same GUID string names that element and
 * identifies the schema, whose single field is a string-to-string map. Reads go through
 * StoredPaths, and each write rebuilds the whole map into a new entity inside a transaction.
 * OnApplicationStarted must run before any member that touches Document, because the UI
 * application is only captured there. LoadedVideoPath holds the last path fetched by name and is
 * cleared whenever a view is activated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Eltador.VideoRecording;

namespace App
{
    public class VideoPathStore : IProgressReporter
    {
        const string DataStorageGuid = "9F9E3FC2-3984-452F-AA55-ABB67DA3B326";
        const string FieldName       = "Paths";
        const string SchemaName      = "Eltador.VideoPathStorage";

        UIApplication uiApplication;

        public VideoPathStore(ApplicationHost application)
        {
            application.OnStarted(OnApplicationStarted);
        }

        void OnApplicationStarted(UIApplication app)
        {
            uiApplication              =  app;
            uiApplication.ViewActivated += OnViewActivated;
        }

        /// <summary>
        /// Any view switch drops the loaded path, so a path loaded while one view was active is not
        /// kept after switching to another.
        /// </summary>
        void OnViewActivated(object _, ViewActivatedEventArgs __) => ClearLoadedPath();

        public void ClearLoadedPath() => LoadedVideoPath = null;

        Document Document => uiApplication.ActiveUIDocument.Document;

        public VideoPath LoadedVideoPath { get; private set; }

        public IEnumerable<string> GetStoredPathNames() => StoredPaths.Keys;

        /// <summary>
        /// On a miss this returns null and leaves any previously loaded path in place.
        /// </summary>
        public VideoPath GetVideoPath(string name)
        {
            if (StoredPaths.TryGetValue(name, out string path))
            {
                LoadedVideoPath = VideoPath.Stored(path);

                return LoadedVideoPath;
            }

            return null;
        }

        public void RemovePath(string name)
        {
            using (var transaction = new RevitTransaction(Document, string.Format(EmbeddedStrings.GetString(21986),
                                                                                  EmbeddedStrings.GetString(22001),
                                                                                  EmbeddedStrings.GetString(22040))))
            {
                Schema schema = Schema;

                DataStorage storage = GetOrCreateDataStorage();

                // With no storage element, or no entity of this schema on it, there is nothing to
                // remove, so the method returns before committing.
                if (storage?.GetEntitySchemaGuids().Any(g => g == schema.GUID) != true)
                {
                    return;
                }

                IDictionary<string,string> map = storage.GetEntity(schema).Get<IDictionary<string,string>>(FieldName);

                // A write happens only when the name is present: the modified map is stored back
                // as a fresh entity that replaces the old one. An unknown name leaves the
                // transaction uncommitted.
                if (map.ContainsKey(name))
                {
                    bool result = map.Remove(name);

                    Entity entity = new Entity(schema);

                    entity.Set(FieldName, map);

                    storage.SetEntity(entity);

                    transaction.Commit();
                }
            }
        }

        public void SavePath(VideoPath path)
        {
            using (var transaction = new RevitTransaction(Document, string.Format(EmbeddedStrings.GetString(21986),
                                                                                  EmbeddedStrings.GetString(22001),
                                                                                  EmbeddedStrings.GetString(22040))))
            {
                Schema schema = Schema;

                // Passing true creates the storage element on the first save, so storage is not
                // null below.
                DataStorage storage = GetOrCreateDataStorage(true);

                Entity entity = new Entity(schema);

                IDictionary<string, string> map;

                if (storage.GetEntitySchemaGuids().Any(g => g == schema.GUID))
                {
                    map = storage.GetEntity(schema).Get<IDictionary<string, string>>(FieldName);

                    // The indexer overwrites an existing entry, so saving the same name twice
                    // keeps only the newer file path.
                    map[path.Name] = path.GetFilePath();

                    entity.Set(FieldName, map);
                }
                else
                {
                    map = new Dictionary<string, string>
                    {
                        {path.Name, path.GetFilePath()}
                    };

                    entity.Set(FieldName, map);
                }

                storage.SetEntity(entity);

                transaction.Commit();
            }
        }

        IDictionary<string, string> StoredPaths
        {
            get
            {
                DataStorage storage = GetOrCreateDataStorage();

                // Looks up the entity by the same GUID the Schema property uses. With no storage
                // or no entity, this returns a new empty dictionary rather than null.
                if (storage?.GetEntitySchemaGuids().Any(g => g == new Guid(DataStorageGuid)) == true)
                {
                    Schema schema = Schema;

                    return storage.GetEntity(schema).Get<IDictionary<string, string>>(FieldName);
                }

                return new Dictionary<string,string>();
            }
        }

        DataStorage GetOrCreateDataStorage(bool create = false)
        {
            FilteredElementCollector collector     = new FilteredElementCollector(Document);
            FilteredElementCollector ofClass       = collector.OfClass(typeof(DataStorage));
            // The storage element is found by a Name equal to the GUID string. When create is
            // false, the result may be null.
            DataStorage              dataStorage   = ofClass.FirstOrDefault(e => e.Name == DataStorageGuid) as DataStorage;

            if (dataStorage == null && create)
            {
                dataStorage = DataStorage.Create(Document);

                dataStorage.Name = DataStorageGuid;
            }

            return dataStorage;
        }

        Schema Schema
        {
            get
            {
                // Reuses the schema if it is already registered in the session and otherwise
                // builds it; later calls then find it through ListSchemas.
                IList<Schema> schemas = Schema.ListSchemas();
                Schema        schema  = schemas.FirstOrDefault(sch => sch.GUID == new Guid(DataStorageGuid));

                if (schema == null)
                {
                    SchemaBuilder builder = new SchemaBuilder(new Guid(DataStorageGuid));

                    builder.SetSchemaName(SchemaName);

                    builder.AddMapField(FieldName, typeof(string), typeof(string))
                           .SetDocumentation(EmbeddedStrings.GetString(22221));

                    schema = builder.Finish();
                }

                return schema;
            }
        }
    }
}
