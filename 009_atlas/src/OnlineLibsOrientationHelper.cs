/// <summary>
/// Translates a requested Orientation into a call to one of three private lock routines: Portrait
/// and Landscape each select their own routine, while None goes to RestoreOrientation.
/// </summary>
public class OnlineLibsOrientationHelper {
	bool autorotateToLandscapeLeft;
	bool autorotateToLandscapeRight;
	bool autorotateToPortrait;
	bool autorotateToPortraitUpsideDown;

	public enum Orientation {
		None = 0,
		Portrait = 1,
		Landscape = 2
	}

	public OnlineLibsOrientationHelper() {}

	public void LockOrientation(Orientation orientation) {
		switch (orientation) {
            case Orientation.None:
                RestoreOrientation();
                break;
            case Orientation.Portrait:
                LockPortrait();
                break;
            case Orientation.Landscape:
                LockLandscape();
                break;
            // Values cast from integers outside 0 to 2 land here and are handled the same way as
            // None.
            default:
                RestoreOrientation();
                break;
        }
	}

	private void RestoreOrientation() {}
	private void LockLandscape() {}
	private void LockPortrait() {}
	
}
