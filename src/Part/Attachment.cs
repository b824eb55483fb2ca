namespace Flux
{
    /// <summary>A file attached to a part: kept inside the part (Data) or linked to its file, optionally sent with the NC code.</summary>
    [Serializable]
    public class Attachment
    {
        /// <summary>What the selection holds to show a part's attachments panel.</summary>
        public class Proxy(Part part)
        {
            public Part Part { get; } = part;
        }

        public string File { get; set; }
        /// <summary>The file's contents (null for a link not yet read).</summary>
        public byte[] Data { get; set; }
        /// <summary>Sent along with the NC code.</summary>
        public bool ExportNC { get; set; }
        /// <summary>Linked: the file is read from its place rather than kept in the part.</summary>
        public bool Link { get; set; }
    }
}
