/*
 * Wraps a license key string in a System.ComponentModel.License so it can be returned wherever the
 * framework expects a license object.
 */
using System.ComponentModel;

namespace FileUploadHelpers {
/// <summary>
/// A license object that carries the license key handed to it.
/// <seealso cref="System.ComponentModel.License">System.ComponentModel.License</seealso>
/// </summary>
internal class FileUploadLicense : License
{
    /// <summary>
    /// The license key of this license.
    /// </summary>
    private string licenseKey;

    /// <summary>
    /// Initializes a new instance of the license.  
    /// </summary>
    /// <param name="licenseKey">
    /// The license key held by this license.
    /// </param>
    internal FileUploadLicense(string licenseKey)
    {
        // The key is stored as given, with no check for null or format; LicenseKey returns this
        // same string.
        this.licenseKey = licenseKey;
    }

    /// <summary>
    /// The license key given when the license was created.
    /// </summary>
    public override string LicenseKey
    {
        get { return licenseKey; }
    }

    /// <summary>
    /// Disposes the license.  There are no resources to release.
    /// </summary>
    public override void Dispose()
    {

    }
}
}
