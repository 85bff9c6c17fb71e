/*
 * Creates a Revit family document from the template path that FamilyFileLocator finds for a family
 * name. If the lookup fails, it throws a plain Exception with an embedded-string message instead.
 */
using System;
using Autodesk.Revit.DB;

namespace App
{
  public class FamilyDocumentFactory
  {
    private readonly FamilyFileLocator familyFileLocator;

    public FamilyDocumentFactory(FamilyFileLocator familyFileLocator)
    {
      this.familyFileLocator = familyFileLocator;
    }

    public Document CreateFamilyDocument(Document document, string familyName)
    {
      string templatePath;
      if (this.familyFileLocator.FindFamilyFileAlternate(familyName, out templatePath))
        return document.Application.NewFamilyDocument(templatePath);
      throw new Exception(EmbeddedStrings.GetString(23209));
    }
  }
}
