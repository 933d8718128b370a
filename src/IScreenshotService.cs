namespace Phoneword
{
    /// <summary>
    /// Platform service (DependencyService) that captures the screen as an image file's bytes.
    /// </summary>
    public interface IScreenshotService
    {
        byte[] Capture();
    }
}
