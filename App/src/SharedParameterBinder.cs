namespace App
{
    /// <summary>
    /// Binds one shared parameter, identified by its GUID, as an instance parameter on a fixed list
    /// of built-in categories of a document.
    /// </summary>
    public class SharedParameterBinder
    {
        /// <summary>
        /// The categories to which our parameter is bound.
        /// </summary>
        private readonly Autodesk.Revit.DB.BuiltInCategory[] categories;

        private readonly string description;

        /// <summary>
        /// The GUID of the parameter we want to add.
        /// </summary>
        private readonly System.Guid parameterGuid;

        /// <summary>
        /// The name of the parameter we wish to add.
        /// </summary>
        private readonly string parameterName;

        /// <summary>
        /// The data type that our parameter value has.
        /// </summary>
        private readonly Autodesk.Revit.DB.ParameterType parameterType;

        public SharedParameterBinder(
            System.Guid guid,
            string name,
            Autodesk.Revit.DB.BuiltInCategory[] boundCategories,
            string parameterDescription,
            Autodesk.Revit.DB.ParameterType type)
        {
            parameterGuid = guid;
            parameterName = name;
            categories = boundCategories;
            description = parameterDescription;
            parameterType = type;
        }

        /// <summary>
        /// Looks the value up by GUID rather than by name, so a same-named parameter from another
        /// source is not picked up; the result can be null if the element does not carry it.
        /// </summary>
        public Autodesk.Revit.DB.Parameter GetParameter(Autodesk.Revit.DB.Element element)
        {
            return element.get_Parameter(parameterGuid);
        }

        /// <summary>
        /// Points the application at a fresh temp file only while binding, then restores the user's
        /// shared parameter file setting.
        /// </summary>
        public void BindWithTemporarySharedFile(Autodesk.Revit.DB.Document document)
        {
            var application =
                document.Application;

            // Save the path of our current shared parameter file.
            var previousFilename =
                application.SharedParametersFilename;

            // Before we can bind our shared parameter, we must first open the shared parameter file.
            // Using the OpenSharedParameterFile methods opens the file assigned to the
            // SharedParametersFilename property. Unfortunately, it is not possible
            // to directly open any other shared parameter file. We therefore need
            // to assign our own shared parameter file to the Application instance.
            var temporaryFilename = System.IO.Path.GetTempFileName();
            // The outer finally deletes the temp file even if restoring the previous filename
            // throws.
            try
            {
                try
                {
                    // OpenSharedParameterFile only reads the file named by this property, so it
                    // has to be switched before binding.
                    application.SharedParametersFilename = temporaryFilename;
                    BindSharedParameter(document);
                }
                finally
                {
                    // Restored before the temp file is deleted, so the application is never left
                    // naming a file that no longer exists.
                    application.SharedParametersFilename = previousFilename;
                }
            }
            finally
            {
                System.IO.File.Delete(temporaryFilename);
            }
        }

        /// <summary>
        /// Expects the application's shared parameter file to be the writable temp file; a fresh
        /// group is created in it on each call.
        /// </summary>
        private void BindSharedParameter(Autodesk.Revit.DB.Document document)
        {
            // Get the application object.
            var application =
                document.Application;

            // Create our definition group - every definition must belong to a group.
            var definitionGroup = application.OpenSharedParameterFile().Groups.Create(
                EmbeddedStrings.GetString(4206));

            // IncrementCounter is never called here, so the flag passed below is false.
            int debugCounter = 0;
            Autodesk.Revit.DB.Definition definition =
                ViewRegistry.Parameters.GetOrCreateDefinition(definitionGroup.Definitions,
                    parameterName,
                    parameterType,
                    description,
                    parameterGuid,
                    debugCounter > 0,
                    true);

            // We additionally have to check whether our shared parameter is already bound.
            // We can load the parameter bindings using Document.ParameterBindings .
            // If this definition is not already bound, we add it to the given elements. There
            // are two types of bindings, instance bindings, and type bindings. We are only
            // interested in the former.
            var parameterBindings =
                document.ParameterBindings;

            // Indexing by definition yields null when nothing is bound yet, which also fails the
            // InstanceBinding test below.
            var existingBinding =
                parameterBindings[definition];

            // A type binding counts as not bound, so it is replaced by an instance binding; an
            // existing instance binding is left untouched, whatever its categories.
            if (existingBinding as Autodesk.Revit.DB.InstanceBinding == null)
            {
                using (
                    var transaction =
                        new RevitTransaction(
                            document,
                            string.Format(
                                EmbeddedStrings.GetString(4221),
                                parameterName)))
                {
                    // To bind a parameter, we first have to create a category set from all
                    // categories, to which we want to bind our definition.
                    var categorySet =
                        new Autodesk.Revit.DB.CategorySet();

                    // Each category is looked up in the document's category settings before it
                    // goes into the set.
                    foreach (var category in categories)
                    {
                        categorySet.Insert(
                            document.Settings.Categories[category]);
                    }

                    // Instance binding binds our parameter per instance, the difference
                    // between an instance parameter and a type parameter is that for each
                    // instance an individual value can be specified, whereas type parameters
                    // are the same for all instances.
                    var instanceBinding =
                        application.Create.NewInstanceBinding(
                            categorySet);

                    // The result of Insert is not checked; the transaction is committed either
                    // way.
                    var inserted =
                        document.ParameterBindings.Insert(definition, instanceBinding);

                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// The Conditional attribute drops calls to this method from builds without DEBUG defined.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        private void IncrementCounter(ref int debugCounter)
        {
            debugCounter++;
        }
    }
}
