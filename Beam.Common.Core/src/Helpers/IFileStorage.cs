namespace Beam.Common.Core.Helpers
{
    /// <summary>
    /// Generically handling local storage in a multiplatform way
    /// </summary>
    public interface IFileStorage
    {

        #region Methods

        /// <summary>
        /// Saves the file.
        /// </summary>
        /// <returns>The full path to the file in local storage</returns>
        string SaveFile(byte[] content, string contentType, string desiredName);

        /// <summary>
        /// Gets the name of the file from a full path
        /// </summary>
        /// <returns>The file name.</returns>
        /// <param name="path">Path.</param>
        string GetFileName(string path);

        /// <summary>
        /// Inits the specified storage path.
        /// </summary>
        /// <param name="storagePath">Storage path.</param>
        void Init(string storagePath);

        /// <summary>
        /// Clears out all local storage
        /// </summary>
        void Clear();

        /// <summary>
        /// Deletes a single file on the full path
        /// </summary>
        /// <param name="path">Path.</param>
        void DeleteFile(string path);

        /// <summary>
        /// Checks if the file exists
        /// </summary>
        /// <returns><c>true</c> if file exist the specified path; otherwise, <c>false</c>.</returns>
        /// <param name="path">Path.</param>
        bool FileExist(string path);
        #endregion
    }
}
