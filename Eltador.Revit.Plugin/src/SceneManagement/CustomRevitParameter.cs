using System;
using System.IO;
using Autodesk.Revit.DB;
using ForgeTypeId = Autodesk.Revit.DB.ForgeTypeId;

namespace Eltador.Revit.Plugin.SceneManagement;

/// <summary>
/// Manages a Parameter with a description purposed for Scene Management
/// </summary>
public class CustomRevitParameter
{
	private readonly BuiltInCategory[] _categories;
	private readonly string _description;
	private readonly ParameterSpecification _parameterSpecification;
	private readonly Guid _guid;
	private readonly string _name;

	public CustomRevitParameter(Guid guid, string name, BuiltInCategory[] categories, string description, ParameterSpecification parameterSpecification)
	{
		_guid = guid;
		_name = name;
		_categories = categories;
		_description = description;
		_parameterSpecification = parameterSpecification;
	}

	public Parameter GetForElement(Element element)
	{
		return element.get_Parameter(_guid);
	}

	/// <summary>
	/// The shared parameters file setting is restored and the temp file deleted even if creating
	/// the parameter fails.
	/// </summary>
	public void UpdateDocument(Document document)
	{
		// Temporarily points the application to an empty shared parameters file and restores the previous one afterwards
		Autodesk.Revit.ApplicationServices.Application application = document.Application;
		string oldSharedParametersFile = application.SharedParametersFilename;
		string tempFile = Path.GetTempFileName();

		try
		{
			try
			{
				application.SharedParametersFilename = tempFile;
				UpdateDocumentWithTempSharedParametersFile(document);
			}
			finally
			{
				application.SharedParametersFilename = oldSharedParametersFile;
			}
		}
		finally
		{
			File.Delete(tempFile);
		}
	}

	private void UpdateDocumentWithTempSharedParametersFile(Document document)
	{
		Autodesk.Revit.ApplicationServices.Application application = document.Application;

		// The group and definition live only in the empty temp file, so creating them cannot clash
		// with the user's own shared parameters.
		var definitionGroup = application.OpenSharedParameterFile().Groups.Create("Eltador");
		var options = new ExternalDefinitionCreationOptions(_name, (ForgeTypeId)_parameterSpecification)
		{
			Description = _description,
			GUID = _guid,
			Visible = BuildMode.IsDebug,
			UserModifiable = true
		};

		var definition = definitionGroup.Definitions.Create(options);

		// The binding is only created when the document lacks an instance binding for this
		// definition, so repeated calls do not rebind.
		if (document.ParameterBindings[definition] is not InstanceBinding)
		{
			using var transaction = new SafeTransaction(document, string.Format(Eltador.Localization.Revit.Parameter_Create_Name, _name));

			var categorySet = new CategorySet();

			// Every listed category must exist in the document's settings.
			foreach (BuiltInCategory builtinCategory in _categories)
			{
				categorySet.Insert(document.Settings.Categories[builtinCategory]);
			}

			InstanceBinding binding = application.Create.NewInstanceBinding(categorySet);
			document.ParameterBindings.Insert(definition, binding);

			transaction.Commit();
		}
	}
}
