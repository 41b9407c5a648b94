/*
 * Derives the Revit release year from the major version of the API assembly.
 */
using System;
using Autodesk.Revit.ApplicationServices;

namespace BeldeRen.LandaZo.Revit.Addin.Adapter;
public static class RevitHelper
{
    private const int _baseYear = 2000;

    public static int RevitYear
    {
        get
        {
            Version? revitVersion = typeof(Application).Assembly.GetName().Version;
            // This adds the major version to 2000, so a major version of 24 gives 2024.
            return _baseYear + revitVersion!.Major;
        }
    }
}
