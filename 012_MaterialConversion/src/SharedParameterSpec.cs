namespace MaterialConversion
{
using System;
using System.IO;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;


    /// <remarks>
    /// Various helper functions for dealing with shared parameters.
    /// </remarks>
    public class SharedParameterSpec
    {
        private readonly BuiltInCategory[] _categories;
        private readonly string _defGroupName;
        private readonly Guid _paramGuid;
        private readonly string _paramName;
        private readonly ParameterType _type;


        #region Constructor
        /// <param name="categories">The categories to bind the parameter to.</param>
        public SharedParameterSpec(Guid paramGuid, string paramName, BuiltInCategory[] categories, string defGroupName, ParameterType dataType)
        {
            _paramGuid = paramGuid;
            _paramName = paramName;
            _categories = categories;
            _defGroupName = defGroupName;
            _type = dataType;
        }
        #endregion


        public Parameter GetParameter(Element el)
        {
            return el.get_Parameter(_paramGuid);
        }

        /// <summary>
        /// Creates and binds a project parameter.
        /// </summary>
        public void CreateSharedParameter(Document doc)
        {
            Application application = doc.Application;

            var previousFile = application.SharedParametersFilename;
            var dummyFileName = System.IO.Path.GetTempFileName();
            try
            {
                try
                {
                    application.SharedParametersFilename = dummyFileName;
                    CreateProjectParameterInternal(doc);
                }
                finally
                {
                    application.SharedParametersFilename = previousFile;
                }
            }
            finally
            {
                File.Delete(dummyFileName);
            }
        }

        private void CreateProjectParameterInternal(Document doc)
        {
            Application application = doc.Application;
            DefinitionFile defFile = application.OpenSharedParameterFile();

            DefinitionGroup dgProject = defFile.Groups.Create("__temp");

            int groupOffset = 0;
#if DEBUG
            IncrementOffset(ref groupOffset);
            IncrementOffset(ref groupOffset);
            IncrementOffset(ref groupOffset);
            IncrementOffset(ref groupOffset);
#endif

            Definition definition = GeometryHelpers.Parameters.CreateDefinition(dgProject.Definitions, _paramName, _type, _defGroupName, _paramGuid, groupOffset > 0, true);

            if (!(doc.ParameterBindings[definition] is InstanceBinding))
            {
                using (var transaction = new TransactionScope(doc, string.Format(Eltador.Localization.Revit.Parameter_Create_Name, _paramName)))
                {
                    var cs = new CategorySet();
                    foreach (var bic in _categories)
                    {
                        var inserted = cs.Insert(doc.Settings.Categories.get_Item(bic));
                    }

                    var binding = application.Create.NewInstanceBinding(cs);
                    doc.ParameterBindings.Insert(definition, binding);

                    transaction.Commit();
                }
            }
        }


        [System.Diagnostics.Conditional("DEBUG")]
        private void IncrementOffset(ref int groupOffset)
        {
            ++groupOffset;
        }
    }
}
