/// <summary>
/// Chooses between two image encodings: PNG, 0 and the default, or JPEG, 1.
/// </summary>
public enum IOSGallaeryLoadImageFormat
{
	PNG,
	JPEG
}
