namespace Flux;

/// <summary>The panel of a report picture's own options (RIPictureGlob shows it beside the picture's)</summary>
public sealed class PicturePropsGlob(RIPicture.PictureProps props) : Glob(props)
{
	public override void GetUI(List<GElement> set)
		=> set.AddM(new GTextBox("Padding", EGTag.None, props, nameof(props.Padding), 0, 50, 1),
					new GCheckBox("Frame", EGTag.None, props, nameof(props.Frame)));
}
