namespace DrawToolsLib.ImageManagment
{
    /// <summary>
    /// An object that shows a project image (a picture shape, a frame's background) and keeps the
    /// reference to it, so the ImageManager can share one stored image among its users.
    /// </summary>
    public interface IImageReference
    {
        ImageReference GetImageReference();

        void SetImageReference(ImageReference imageReference);
    }
}
