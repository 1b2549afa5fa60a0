/*
 * Carries an action that receives the photo data as a Stream.
 */
using System;
using System.IO;

namespace BrivoNex.Models.Manage
{
    public class UploadPhotoCallback
    {
        public Action<Stream> Callback { get; set; }
    }
}
