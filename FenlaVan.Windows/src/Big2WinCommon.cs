/*
 * Declares delegate types with the same shapes as IBig2WinMain's MainCommand, Processing(string)
 * and Processed members.
 */
namespace FenlaVan.Windows
{

public delegate object MainCommandDelegate(string cmommand, object[] objs);
public delegate void SetStatusProcessingDelegate(string message);
public delegate void SetStatusProcessedDelegate();
}
