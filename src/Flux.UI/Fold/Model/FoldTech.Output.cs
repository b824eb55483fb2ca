namespace Flux
{
	public partial class FoldTech
	{
		/// <summary>The programs made last</summary>
		public List<ProgOutput> Outputs { get; } = [];

		/// <summary>The program file: "&lt;part&gt;.xml" in the fold code destination (beside the part's file, or in the
		/// temp folder, when no destination is set)</summary>
		public string ProgramFile
		{
			get
			{
				var dest = Settings.Outputs.FoldCodeDestination;
				string dir = !string.IsNullOrWhiteSpace(dest) ? FX.ExpandPath(dest, FMachine.Id, Owner.DisplayName)
						   : Path.GetDirectoryName(Owner.Info.FileName ?? "") is { Length: > 0 } d ? d : Path.GetTempPath();
				return Path.Combine(dir, (Owner.Info.RootFileName ?? Owner.DisplayName) + ".xml");
			}
		}

		/// <summary>Writes the fold program (askOverwrite, when given, is asked before a file is replaced)</summary>
		public void GenAllOutputs(Func<string, bool> askOverwrite = null)
		{
			Outputs.Clear();
			var file = ProgramFile;
			var po = new ProgOutput(ProgOutput.EKind.Code, file) { Part = Owner };
			if (File.Exists(file) && askOverwrite != null && !askOverwrite(file))
				po.Status = ProgOutput.EStatus.Cancelled;
			else
				try
				{
					Directory.CreateDirectory(Path.GetDirectoryName(file));
					var doc = FoldProgram.Make(this);
					po.Text = doc.ToString();
					doc.Save(file);
					po.Status = ProgOutput.EStatus.Success;
					CodeDirty = false;
				}
				catch (Exception e) when (e is IOException or UnauthorizedAccessException)
				{
					po.Status = ProgOutput.EStatus.Failure;
					po.Message = e.Message;
				}
			Outputs.Add(po);
		}
	}
}
