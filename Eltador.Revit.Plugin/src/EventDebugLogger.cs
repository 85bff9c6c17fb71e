/*
 * Subscribes to the host application's view-activation and document-lifecycle events and writes
 * one debug log entry per event. Each handler formats a few fields of its event arguments and
 * passes them to Write, which wraps the text between a foreground colour code and a reset. Events
 * still in progress are written in dark gray and finished events in white. Colour support is
 * checked once in the constructor, so every colour helper returns plain text when it is off.
 * Document changes are gathered into one multi-line entry, with added, modified and deleted
 * elements in green, yellow and red.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;

using Eltador.Logging;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Eltador.Revit.Plugin
{
    /// <summary>
    /// Debug aid that writes host view and document events to the log, coloured with ANSI escape
    /// codes when the console accepts them.
    /// </summary>
    public class EventDebugLogger
    {
        /// <summary>
        /// Every entry, single-line or multi-line, is written at debug level through this logger.
        /// </summary>
        private readonly ILogger _logger;

        /// <summary>
        /// Standard ANSI foreground codes: 30 to 37 for the dark colours and Gray, 90 to 97 for the
        /// bright ones. For example, Red maps to 91 and is emitted as ESC[91m.
        /// </summary>
        private static readonly Dictionary<ConsoleColor, int> ConsoleColorCodes = new Dictionary<ConsoleColor, int>
        {
            { ConsoleColor.Black, 30 },
            { ConsoleColor.DarkRed, 31 },
            { ConsoleColor.DarkGreen, 32 },
            { ConsoleColor.DarkYellow, 33 },
            { ConsoleColor.DarkBlue, 34 },
            { ConsoleColor.DarkMagenta, 35 },
            { ConsoleColor.DarkCyan, 36 },
            { ConsoleColor.Gray, 37 },
            { ConsoleColor.DarkGray, 90 },
            { ConsoleColor.Red, 91 },
            { ConsoleColor.Green, 92 },
            { ConsoleColor.Yellow, 93 },
            { ConsoleColor.Blue, 94 },
            { ConsoleColor.Magenta, 95 },
            { ConsoleColor.Cyan, 96 },
            { ConsoleColor.White, 97 }
        };

        /// <summary>
        /// Set once in the constructor and read by SetForegroundColor and ResetColor on every
        /// write.
        /// </summary>
        private readonly bool _supportsColoredConsole;

        public EventDebugLogger(UIControlledApplication application, ILogger logger)
        {
            _logger = logger;
            // When colour escape sequences cannot be enabled, the colour helpers return empty
            // strings so the log holds plain text.
            _supportsColoredConsole = ConsoleConfigurationMethods.EnableColorsViaEscapeSequences();
            // Subscribing from the constructor means that creating the object is enough to start
            // logging. The event delegates keep the instance alive even if the caller discards it.
            BindToEvents(application);
        }

        /// <summary>
        /// The reloading-latest events are attached through Subscribe methods; every other event
        /// here uses +=.
        /// </summary>
        private void BindToEvents(UIControlledApplication application)
        {
            application.ViewActivated += OnViewActivated;
            application.ViewActivating += OnViewActivating;
            application.ControlledApplication.DocumentCreating += OnDocumentCreating;
            application.ControlledApplication.DocumentCreated += OnDocumentCreated;
            application.ControlledApplication.DocumentOpening += OnDocumentOpening;
            application.ControlledApplication.DocumentOpened += OnDocumentOpened;
            application.ControlledApplication.DocumentSavingAs += OnDocumentSavingAs;
            application.ControlledApplication.DocumentSavedAs += OnDocumentSavedAs;
            application.ControlledApplication.DocumentClosing += OnDocumentClosing;
            application.ControlledApplication.DocumentClosed += OnDocumentClosed;
            application.ControlledApplication.DocumentSynchronizingWithCentral += OnDocumentSynchronizingWithCentral;
            application.ControlledApplication.DocumentSynchronizedWithCentral += OnDocumentSynchronizedWithCentral;
            application.ControlledApplication.SubscribeDocumentReloadingLatest(OnDocumentReloadingLatest);
            application.ControlledApplication.SubscribeDocumentReloadedLatest(OnDocumentReloadedLatest);
            application.ControlledApplication.DocumentChanged += OnDocumentChanged;
        }

        private string SetForegroundColor(ConsoleColor color)
        {
            if (!_supportsColoredConsole)
            {
                return string.Empty;
            }

            // Throws KeyNotFoundException for a ConsoleColor missing from the table; all sixteen
            // values are listed.
            return $"\x1B[{ConsoleColorCodes[color]}m";
        }

        /// <summary>
        /// ESC[0m resets all attributes, so each entry ends the colour it began and does not carry
        /// it into the next log line.
        /// </summary>
        private string ResetColor
        {
            get
            {
                if (!_supportsColoredConsole)
                {
                    return string.Empty;
                }

                return "\x1B[0m";
            }
        }

        /// <summary>
        /// With colours on, Write(Green, "x") logs ESC[92m x ESC[0m with no spaces. With colours
        /// off it logs just "x".
        /// </summary>
        private void Write(ConsoleColor color, string text)
        {
            _logger.LogDebug(SetForegroundColor(color) + text + ResetColor);
        }

        private void OnViewActivating(object sender, ViewActivatingEventArgs args)
        {
            // If NewActiveView is null, both the name and the title interpolate as empty text.
            Write(ConsoleColor.DarkGray, $"View activating: {args.NewActiveView?.Name} ({args.NewActiveView?.Document.Title})");
        }

        private void OnViewActivated(object sender, ViewActivatedEventArgs args)
        {
            // Status is included so failed activations can be told apart from successful ones.
            Write(ConsoleColor.White, $"View activated ({args.Status}): {args.CurrentActiveView?.Name}");
        }

        private void OnDocumentCreating(object sender, DocumentCreatingEventArgs args)
        {
            Write(ConsoleColor.DarkGray, $"Document creating: {args.DocumentType} - {args.Template}");
        }

        private void OnDocumentCreated(object sender, DocumentCreatedEventArgs args)
        {
            Write(ConsoleColor.White, $"Document created ({args.Status}): {args.Document?.Title}");
        }

        private void OnDocumentOpening(object sender, DocumentOpeningEventArgs args)
        {
            // Only the path is known at this point, so it is logged in place of a title.
            Write(ConsoleColor.DarkGray, $"Document opening: {args.DocumentType} - {args.PathName}");
        }

        private void OnDocumentOpened(object sender, DocumentOpenedEventArgs args)
        {
            Write(ConsoleColor.White, $"Document opened ({args.Status}): {args.Document?.Title}");
        }

        private void OnDocumentSavingAs(object sender, DocumentSavingAsEventArgs args)
        {
            Write(ConsoleColor.DarkGray, $"Document saving as: {args.Document.Title} - {args.PathName}");
        }

        private void OnDocumentSavedAs(object sender, DocumentSavedAsEventArgs args)
        {
            Write(ConsoleColor.White, $"Document saved as ({args.Status}): {args.Document?.Title}");
        }

        private void OnDocumentClosing(object sender, DocumentClosingEventArgs args)
        {
            // The id is logged with the title so this line can be matched with the closed event,
            // which reports only the id.
            Write(ConsoleColor.DarkGray, $"Document closing: {args.Document.Title} ({args.DocumentId})");
        }

        private void OnDocumentClosed(object sender, DocumentClosedEventArgs args)
        {
            // Only DocumentId is read here, matching the id printed by the closing handler.
            Write(ConsoleColor.White, $"Document closed ({args.Status}): {args.DocumentId}");
        }

        private void OnDocumentSynchronizingWithCentral(object sender, DocumentSynchronizingWithCentralEventArgs args)
        {
            Write(ConsoleColor.DarkGray, $"Document synchronizing: {args.Document.Title}");
        }

        private void OnDocumentSynchronizedWithCentral(object sender, DocumentSynchronizedWithCentralEventArgs args)
        {
            Write(ConsoleColor.White, $"Document synchronized ({args.Status}): {args.Document.Title}");
        }

        private void OnDocumentReloadingLatest(object sender, DocumentReloadingLatestEventArgs args)
        {
            Write(ConsoleColor.DarkGray, $"Document reloading latest: {args.Document.Title}");
        }

        private void OnDocumentReloadedLatest(object sender, DocumentReloadedLatestEventArgs args)
        {
            Write(ConsoleColor.White, $"Document reloaded latest ({args.Status}): {args.Document.Title}");
        }

        /// <summary>
        /// Builds one multi-line entry per change so added, modified and deleted ids stay grouped
        /// under their transaction.
        /// </summary>
        private void OnDocumentChanged(object sender, DocumentChangedEventArgs args)
        {
            // The document is taken from the arguments so element ids can be resolved to elements
            // below.
            var document = args.GetDocument();
            var text = new StringBuilder();
            text.Append(SetForegroundColor(ConsoleColor.White));
            text.AppendLine($"Document changed: {document.Title}");
            // Transaction names are joined with commas. For names "Move" and "Rotate" the line
            // reads "  during Move, Rotate (…)", followed by the operation.
            text.AppendLine($"  during {string.Join(", ", args.GetTransactionNames())} ({args.Operation})");
            var addedIds = args.GetAddedElementIds();
            // An empty group is skipped entirely, so no colour code is written for it.
            if (addedIds.Count > 0)
            {
                // The colour code is appended once before the group; all of its lines share that
                // colour until the next code.
                text.Append(SetForegroundColor(ConsoleColor.Green));
                foreach (var id in addedIds)
                {
                    var element = document.GetElement(id);
                    // Each added id is resolved in the document and printed with the element's
                    // string form and its Name.
                    text.AppendLine($"  + {id} ({element}: {element.Name})");
                }
            }

            var modifiedIds = args.GetModifiedElementIds();
            if (modifiedIds.Count > 0)
            {
                // Yellow marks the modified group and follows on from any green lines written
                // above.
                text.Append(SetForegroundColor(ConsoleColor.Yellow));
                foreach (var id in modifiedIds)
                {
                    var element = document.GetElement(id);
                    text.AppendLine($"  * {id} ({element}: {element.Name})");
                }
            }

            var deletedIds = args.GetDeletedElementIds();
            if (deletedIds.Count > 0)
            {
                text.Append(SetForegroundColor(ConsoleColor.Red));
                // Deleted elements are no longer in the document, so only their ids are printed.
                text.AppendLine($"  - {string.Join(" ", deletedIds)}");
            }

            // A single reset after the last group ends whichever colour was active, whether it was
            // white, green, yellow or red.
            text.Append(ResetColor);

            // The whole change set is logged as one call, so the lines of one transaction are not
            // interleaved with other log output.
            _logger.LogDebug(text.ToString());
        }
    }
}
