namespace Eltador.Archicad.ArchicadApi;

/// <summary>
/// Values must match the host's numeric codes exactly; only NO_ERROR (0) means success.
/// </summary>
[Serializable]
public enum HostApiErrCode
{
// ReSharper disable IdentifierTypo
#pragma warning disable SA1310
#pragma warning disable SA1303
    NO_ERROR = 0,
    NoError = NO_ERROR,
    NONE = NO_ERROR,

    // OSErr codes are taken from Apple Human Interface Guidelines.

    // Disk errors
    ErrRead = -19,
    ErrDskFul = -34,
    ErrIO = -36,

    // File errors
    ErrEof = -39,
    ErrFnf = -43,
    ErrParam = -50,
    ErrPerm = -54,
    ErrWrPerm = -61,
    ErrNoScrap = -100,

    // Memory errors
    ErrMemoryFull = -108,
    ErrNilHandle = -109,
    ErrMemWZ = -111,
    ErrMemLocked = -117,

    // Resource errors
    ErrUserCanceled = -128,

    // Machine dependent errors
    ErrTime = -2015,
    ErrNilPtr = -7001,
    ErrEmptyHandle = -7002,

    /// <summary>
    /// Error and Cancel are generic codes next to the OS-style ones, not host API codes.
    /// </summary>
    Error = -7003,
    Cancel = -7004,

    /// <summary>
    /// Host API codes are offsets from APIErrorStart, grouped by hundreds: APIERR_GENERAL is
    /// APIErrorStart + 1, and APIERR_BADID is APIErrorStart + 101.
    /// </summary>
    APIErrorStart = -2130313216,
    APIERR_GENERAL = -2130313215,
    APIERR_MEMFULL = -2130313214,
    APIERR_CANCEL = -2130313213,
    GeneralError = APIERR_GENERAL,
    CancelledByUser = APIERR_CANCEL,
    UndoCommandCancelled = APIERR_CANCEL,

    // Wrong parameters
    APIERR_BADID = -2130313115,
    APIERR_BADINDEX = -2130313114,
    APIERR_BADNAME = -2130313113,
    APIERR_BADPARS = -2130313112,
    APIERR_BADPOLY = -2130313111,
    APIERR_BADDATABASE = -2130313110,
    APIERR_BADWINDOW = -2130313109,
    API_ERR_CAMERA = APIERR_BADWINDOW,
    APIERR_BADKEYCODE = -2130313108,
    APIERR_BADPLATFORMSIGN = -2130313107,
    APIERR_BADPLANE = -2130313106,
    APIERR_BADUSERID = -2130313105,
    APIERR_BADVALUE = -2130313104,
    APIERR_BADELEMENTTYPE = -2130313103,
    APIERR_IRREGULARPOLY = -2130313102,

    // Forbidden calls in the current context
    APIERR_NO3D = -2130313015,
    APIERR_NOMORE = -2130313014,
    APIERR_NOPLAN = -2130313013,
    APIERR_NOLIB = -2130313012,
    APIERR_NOLIBSECT = -2130313011,
    APIERR_NOSEL = -2130313010,
    APIERR_NOTEDITABLE = -2130313009,
    APIERR_NOTSUBTYPEOF = -2130313008,
    APIERR_NOTEQUALMAIN = -2130313007,
    APIERR_NOTEQUALREVISION = -2130313006,
    APIERR_NOTEAMWORKPROJECT = -2130313005,

    // Item already or not registered
    APIERR_NOUSERDATA = -2130312996,
    APIERR_MOREUSER = -2130312995,
    APIERR_LINKEXIST = -2130312994,
    APIERR_LINKNOTEXIST = -2130312993,
    APIERR_WINDEXIST = -2130312992,
    APIERR_WINDNOTEXIST = -2130312991,
    APIERR_UNDOEMPTY = -2130312990,
    APIERR_REFERENCEEXIST = -2130312989,

    // Attempt to use a "name" which is not unique
    APIERR_NAMEALREADYUSED = -2130312988,

    // Element doesn't exist in the actual access context
    APIERR_ATTREXIST = -2130312915,
    APIERR_DELETED = -2130312914,
    APIERR_LOCKEDLAY = -2130312913,
    APIERR_HIDDENLAY = -2130312912,
    APIERR_INVALFLOOR = -2130312911,
    APIERR_NOTMINE = -2130312910,

    // Access rights overruled
    APIERR_NOACCESSRIGHT = -2130312909,

    // Property or classification error
    APIERR_BADPROPERTYFORELEM = -2130312908,
    APIERR_BADCLASSIFICATIONFORELEM = -2130312907,

    // Module command failed
    APIERR_MODULNOTINSTALLED = -2130312815,
    APIERR_MODULCMDMINE = -2130312814,
    APIERR_MODULCMDNOTSUPPORTED = -2130312813,
    APIERR_MODULCMDVERSNOTSUPPORTED = -2130312812,
    APIERR_NOMODULEDATA = -2130312811,

    // Parameters drawing and recording
    APIERR_PAROVERLAP = -2130312715,
    APIERR_PARMISSING = -2130312714,
    APIERR_PAROVERFLOW = -2130312713,
    APIERR_PARIMPLICIT = -2130312712,

    // Run-time drawing and recording
    APIERR_RUNOVERLAP = -2130312706,
    APIERR_RUNMISSING = -2130312705,
    APIERR_RUNOVERFLOW = -2130312704,
    APIERR_RUNIMPLICIT = -2130312703,
    APIERR_RUNPROTECTED = -2130312702,

    // Data-record drawing
    APIERR_EOLOVERLAP = -2130312696,
    APIERR_TABOVERLAP = -2130312686,

    // Programming language interface errors
    APIERR_NOTINIT = -2130312315,
    APIERR_NESTING = -2130312314,

    // Generic program errors
    APIERR_NOTSUPPORTED = -2130312313,
    APIERR_REFUSEDCMD = -2130312312,
    APIERR_REFUSEDPAR = -2130312311,
    APIERR_READONLY = -2130312310,
    APIERR_SERVICEFAILED = -2130312309,
    APIERR_COMMANDFAILED = -2130312308,
    APIERR_NEEDSUNDOSCOPE = -2130312307,

    // Error in the macro library
    APIERR_MISSINGCODE = -2130312215,
    APIERR_MISSINGDEF = -2130312214,
// ReSharper restore IdentifierTypo
#pragma warning restore SA1310
#pragma warning restore SA1303
}
