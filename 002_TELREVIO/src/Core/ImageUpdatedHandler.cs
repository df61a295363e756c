/*
 * Defines a callback type that takes one ImageData and returns nothing.
 */
namespace TELREVIO.Core
{
    public delegate void ImageUpdatedHandler(ImageData image);
}
