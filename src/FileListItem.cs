namespace VehicleHelper;

/// <summary>
/// One entry of <see cref="AIFileListResult.Items"/>.
/// </summary>
public class FileListItem
{
}
