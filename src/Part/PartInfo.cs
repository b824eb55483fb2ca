namespace Flux
{
    /// <summary>What is known about a part besides its geometry: names, files, material, unit, attachments.</summary>
    [Serializable]
    public class PartInfo
    {
        public string Name { get; set; }
        /// <summary>The part file it is saved to (blank: never saved).</summary>
        public string FileName { get; set; }
        /// <summary>The file it was made from (a DXF, a 3D model...).</summary>
        public string SrcFilename { get; set; }
        /// <summary>The part's file name without folder and extension (else its name).</summary>
        public string RootFileName => string.IsNullOrEmpty(FileName) ? Name : Path.GetFileNameWithoutExtension(FileName);

        public string MatlName { get; set; } = "Steel";
        /// <summary>The material MatlName names (the first known one if none does).</summary>
        public Material Material => Material.Find(MatlName, true);

        /// <summary>The unit the part is shown in (a new part: the settings')</summary>
        public EUnit Unit { get; set; } = FX.DefaultUnit;
        public Attachment[] Attachments { get; set; } = [];
        /// <summary>The build of the program that saved the part.</summary>
        public int FXBuildNo { get; set; }
        /// <summary>How many of this part an assembly holds.</summary>
        public int QtyInAssy { get; set; } = 1;
        /// <summary>True if the part came from a 3D model (its drawing is an unfolding).</summary>
        public bool IsSrc3D { get; set; }
        /// <summary>The id of the nest-job part this part stands for.</summary>
        /// <summary>The part this is the info of</summary>
        public Part Owner { get; set; }
        public int NestID { get; set; }
        /// <summary>Gap kept round the part when it is nested (0: the job's)</summary>
        public float PartGap { get; set; }
        /// <summary>True for parts that must not be saved (read-only opens).</summary>
        public bool CannotSave { get; set; }
        /// <summary>The response file a calling program waits on (blank: none).</summary>
        public string BoostResp { get; set; }
        /// <summary>Named settings kept with the part (e.g. "GRIPPER": the robot gripper chosen for it).</summary>
        public Dictionary<string, string> Dict { get; set; } = [];

        /// <summary>Reads the linked attachments' data from their files (all of them if force, else those not read yet).</summary>
        public void LoadAttachments(bool force)
        {
            foreach (var a in Attachments.Where(a => a.Link && (force || a.Data == null)))
                if (File.Exists(a.File)) a.Data = File.ReadAllBytes(a.File);
        }

        /// <summary>Tells the calling program (through BoostResp) that the part was saved, and whether it failed or was cancelled.</summary>
        public void NotifyPartSaved(bool failed = false, bool cancelled = false)
        {
            if (string.IsNullOrWhiteSpace(BoostResp)) return;
            File.AppendAllText(BoostResp, $"{(failed ? "FAILED" : cancelled ? "CANCELLED" : "SAVED")}|{FileName}{Environment.NewLine}");
        }
    }
}
