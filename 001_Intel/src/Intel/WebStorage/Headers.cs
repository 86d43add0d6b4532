using System.Text;


namespace Intel.WebStorage
{
    /// <summary>
    /// This structure contains information about mandatory and optional file header fields.
    /// </summary>
    public struct Headers
    {
        private const int MAX_HEADER_FIELD_LENGTH = 256;
        private string _contentType;
        private string _contentEncoding;
        private string _contentDisposition;
        private string _cacheControl;
        private string _xFrameOptions;
        private string _webUIlink;

        /// <summary>
        /// The file-type of the requested item. You can define up to 256 characters in this field.
        /// </summary>
        public string ContentType
        {
            get
            {
                return _contentType;
            }
            set
            {
                // Null and empty values are accepted and left out by ToString. Otherwise 256
                // characters pass and 257 throw.
                if (!string.IsNullOrEmpty(value) && value.Length > MAX_HEADER_FIELD_LENGTH)
                {
                    throw new WebStorageException("Content-Type header field can contain up to 256 characters.");
                }
                _contentType = value;
            }
        }

        /// <summary>
        /// The type of compression used by the file. you can define up to 256 characters in this field.
        /// You must define this field if your file is compressed.
        /// </summary>
        public string ContentEncoding
        {
            get
            {
                return _contentEncoding;
            }
            set
            {
                if (!string.IsNullOrEmpty(value) && value.Length > MAX_HEADER_FIELD_LENGTH)
                {
                    throw new WebStorageException("Content-Encoding header field can contain up to 256 characters.");
                }
                _contentEncoding = value;
            }
        }

        /// <summary>
        /// Content-Disposition is an optional field. you can define up to 256 characters in this field.
        /// </summary>
        public string ContentDisposition
        {
            get
            {
                return _contentDisposition;
            }
            set
            {
                if (!string.IsNullOrEmpty(value) && value.Length > MAX_HEADER_FIELD_LENGTH)
                {
                    throw new WebStorageException("Content-Disposition header field can contain up to 256 characters.");
                }
                _contentDisposition = value;
            }
        }

        /// <summary>
        /// Cache-Control directs to the client that no user devices including the client
        /// should use and/or store the cache content of the file.
        /// Provides additional directive to improve security. You can define up to 256 characters in this field.
        /// </summary>
        public string CacheControl
        {
            get
            {
                return _cacheControl;
            }
            set
            {
                if (!string.IsNullOrEmpty(value) && value.Length > MAX_HEADER_FIELD_LENGTH)
                {
                    throw new WebStorageException("Cache-Control header field can contain up to 256 characters.");
                }
                _cacheControl = value;
            }
        }

        /// <summary>
        /// Prevents Clickjacking. Provides additional directive to improve security. You can define up to 256 characters in this field.
        /// </summary>
        public string XFrameOptions
        {
            get
            {
                return _xFrameOptions;
            }
            set
            {
                if (!string.IsNullOrEmpty(value) && value.Length > MAX_HEADER_FIELD_LENGTH)
                {
                    throw new WebStorageException("X-Frame-Options header field can contain up to 256 characters.");
                }
                _xFrameOptions = value;
            }
        }

        /// <summary>
        /// Link to a file appearing in the AMT's Web UI.
        /// </summary>
        public string Link
        {
            get
            {
                return _webUIlink;
            }
            set
            {
                // Link has no length check and is written after the headers element, not inside
                // it.
                _webUIlink = value;
            }
        }

        /// <summary>
        /// Returns the string representation of the metadata.
        /// </summary>
        /// <returns>The string representation of the metadata.</returns>
        public override string ToString()
        {
            // Fields are written in a fixed order and only when non-empty. A default instance
            // yields "<metadata><headers></headers></metadata>".
            StringBuilder sb = new StringBuilder();
            sb.Append("<metadata>");
            sb.Append("<headers>");
            if (!string.IsNullOrEmpty(this.ContentType))
            {
                sb.Append("<h>Content-Type:" + Escape(this.ContentType) + "</h>");
            }
            if (!string.IsNullOrEmpty(this.ContentEncoding))
            {
                sb.Append("<h>Content-Encoding:" + Escape(this.ContentEncoding) + "</h>");
            }
            if (!string.IsNullOrEmpty(this.ContentDisposition))
            {
                sb.Append("<h>Content-Disposition:" + Escape(this.ContentDisposition) + "</h>");
            }
            if (!string.IsNullOrEmpty(this.CacheControl))
            {
                sb.Append("<h>Cache-Control:" + Escape(this.CacheControl) + "</h>");
            }
            if (!string.IsNullOrEmpty(this.XFrameOptions))
            {
                sb.Append("<h>X-Frame-Options:" + Escape(this.XFrameOptions) + "</h>");
            }
            sb.Append("</headers>");

            if (!string.IsNullOrEmpty(this.Link))
            {
                sb.Append("<link>" + Escape(this.Link) + "</link>");
            }
            sb.Append("</metadata>");
            return sb.ToString();
        }

        /// <summary>
        /// Escapes the XML markup characters of a metadata value.
        /// </summary>
        private static string Escape(string value)
        {
            // "&" must be replaced first; if it were replaced last, the "&lt;" produced for "<"
            // would become "&amp;lt;". Example: "a<b&c" becomes "a&lt;b&amp;c".
            return value.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
        }

        /// <summary>
        /// Gets the byte representation of the metadata.
        /// </summary>
        /// <returns>The byte representation of the metadata.</returns>
        public byte[] GetBytes()
        {
            string metadata = this.ToString();
            // The UTF-8 byte count can exceed the character count. These bytes open the first
            // fixed-size upload body, so their length limits how much file data fits there.
            return Encoding.UTF8.GetBytes(metadata);
        }

    }
}
