/// <summary>
/// Enums for Android-side values: activity result codes, calendar months, dialog outcomes, camera
/// capture modes, plus-button size and annotation, and license check results; none contains logic.
/// </summary>
public enum AdroidActivityResultCodes {
	RESULT_OK = -1, RESULT_CANCELED = 0, RESULT_FIRST_USER = 1
}
public enum AndroidMonth {
	/// <summary>
	/// Months count from zero, as java.util.Calendar does, so DECEMBER is 11.
	/// </summary>
	JANUARY = 0, FEBRUARY = 1, MARCH = 2, APRIL = 3, MAY = 4, JUNE = 5, JULY = 6, AUGUST = 7, SEPTEMBER = 8,
	OCTOBER = 9, NOVEMBER = 10, DECEMBER = 11
}
public enum AndroidDialogResult {
	YES, NO, RATED, REMIND, DECLINED, CLOSED
}
public enum AN_CameraCaptureType {
	Thumbnail = 0, FullSizePhoto = 1
}

public enum AN_PlusBtnSize {
    SIZE_SMALL = 0, SIZE_MEDIUM = 1, SIZE_TALL = 2, SIZE_STANDARD = 3
}

public enum AN_PlusBtnAnnotation {
    ANNOTATION_NONE = 0, ANNOTATION_BUBBLE = 1, ANNOTATION_INLINE = 2
}

public enum AN_LicenseRequestResult {
    /// <summary>
    /// There are no explicit values, so members are numbered 0 to 9 in declared order, and
    /// reordering them changes every number after the move.
    /// </summary>
    RESULT_LICENSED,
    RESULT_RETRY,
    RESULT_NOT_LICENSED,
    ERROR_CHECK_IN_PROGRESS,
    ERROR_INVALID_PACKAGE_NAME,
    ERROR_INVALID_PUBLIC_KEY,
    ERROR_MISSING_PERMISSION,
    ERROR_NON_MATCHING_UID,
    ERROR_NOT_MARKET_MANAGED,
    ERROR_UNKNOWN
}
