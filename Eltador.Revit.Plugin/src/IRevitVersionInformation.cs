using System;

namespace Eltador.Revit.Plugin
{
    /// <summary>
    /// Gives the host Revit version as an enum value.
    /// </summary>
    public interface IRevitVersionInformation
    {
        /// <summary>
        /// The version of Revit we are running in
        /// </summary>
        public RevitVersion RevitVersion { get; }
    }

    /// <summary>
    /// The revit version.
    /// We keep the oldest supported versions.
    /// </summary>
    [Serializable()]
    public enum RevitVersion
    {
        /// <summary>
        /// UNKNOWN is the zero default, used when the host version is not recognised.
        /// </summary>
        UNKNOWN = 0,
        REVIT2014 = 1,
        REVIT2015 = 2,
        REVIT2016 = 3,
        REVIT2017 = 4,
        /// <summary>
        /// A point release has its own entry, so later values sit one above their year order.
        /// </summary>
        REVIT2017_1 = 5,
        REVIT2018 = 6,
        REVIT2019 = 7, 
        REVIT2020 = 8,
        REVIT2021 = 9,
        REVIT2022 = 10,
        REVIT2023 = 11,
        REVIT2024 = 12,
        REVIT2025 = 13,
        REVIT2026 = 14,
    }
}
