/*
 * Maps named CRM API errors to explicit integer codes. Values are listed out of numeric order,
 * with RequestFailed as 1000 placed after 1062. Casting an unlisted int gives an unnamed value.
 */
namespace ClmPlayer.Utils;

public enum CrmApiErrorCodes
{
    NoProductsInMySetup = 0,
    DuplicateFieldNames = 6,
    CallbackIsMissing = 1001,
    ObjectNameIsMissing = 1002,
    ObjectCanNotBeAccessed = 1011,
    ObjectCanNotBeAccessedSaveObject = 1211,
    FieldsCannotBeAccessed = 1021,
    InvalidWhereClause = 1030,
    ErrorDownloadingAttachmentField = 1031,
    SortFieldCanNotBeAccessed = 1041,
    InvalidSortOrder = 1042,
    NonIntegerLimit = 1051,
    WrongFileType = 1061,
    TooLarge = 1062,
    RequestFailed = 1000,
    APICallbackIsMissing = 2000,
    APICallbackIsNotJSFunction = 2001,
    APIObjectNameOrFieldIsMissing = 2002,
}
