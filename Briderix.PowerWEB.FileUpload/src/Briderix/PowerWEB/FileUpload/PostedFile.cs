/*
 * Holds the details of one uploaded file as a read-only record. The constructor takes every value
 * once and the properties only return them, so an instance never changes after it is built.
 */
namespace Briderix.PowerWEB.FileUpload
{
public class PostedFile
{
    #region PostedFile

    /// <summary>
    /// Every initializer below is overwritten by the constructor, so a field holds null only when
    /// null is passed in.
    /// </summary>
    private string fileName            = "";
    private string savedFilePath       = "";
    private string tempFilePath        = "";
    private string uniqueID = "";
    private int bytesUploaded = 0;
    private int fileSize            = 0;
    private string controlID = null;
    private string controlClientID = null;

    public PostedFile(string fileName, 
                      string savedFilePath, 
                      string tempFilePath,
                      string uniqueID,
                      int fileSize,
                      int bytesUploaded, 
                      string controlID,
                      string controlClientID)
    {
        this.fileName = fileName;
        this.savedFilePath = savedFilePath;
        this.tempFilePath = tempFilePath;
        this.uniqueID = uniqueID;
        // Both counts are stored as passed; nothing compares BytesUploaded with FileSize or
        // rejects negative values.
        this.bytesUploaded = bytesUploaded;
        this.fileSize = fileSize;
        this.controlID = controlID;
        this.controlClientID = controlClientID;
    }

    public string ControlID
    {
        get { return controlID; }
    }

    /// <summary>
    /// Internal, so only this assembly can read the client ID.
    /// </summary>
    internal string ControlClientID
    {
        get { return controlClientID; }
    }

    public string UniqueID
    {
        get { return uniqueID; }
    }

    public int BytesUploaded
    {
        get { return bytesUploaded; }
    }

    public int FileSize
    {
        get { return fileSize; }
    }

    public string FileName
    {
        get { return fileName; }
    }

    public string SavedFilePath
    {
        get { return savedFilePath; }
    }

    public string TempFilePath
    {
        get { return tempFilePath; }
    }

    #endregion
}
}
