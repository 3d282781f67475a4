/*
 * Exposes two storage images as static, settable, process-wide paths under the storage/ folder.
 */
namespace UserInterface.Assets
{
    public class storage
    {
        public storage()
        {
        }
		
		public static string img_storage_gauge { get; set; } = "storage/img_storage_gauge.png";
		public static string img_storage_pointer { get; set; } = "storage/img_storage_pointer.png";
	}
}
