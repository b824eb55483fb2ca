/*
 * Makes the panel for a picture item by concatenating the globs for its Props object with one of
 * this class; the private constructor leaves Make as the only way in. While attached, it watches
 * Props and reports any change there as a change of the picture itself.
 */
namespace Flux;

public sealed class RIPictureGlob: Glob, IModifySink
{
	private RIPictureGlob(RIPicture pic): base(pic)
	{
		mPicture = pic;
		mProps = pic.Props;
	}

	protected override void OnAttach()
		=> Hub.Watch(this, mProps);
	protected override void OnDetach()
		=> Hub.Unwatch(this, mProps);
	void IModifySink.Modified(object obj)
	{
		if (obj == mProps)
			Hub.Modified(mPicture);
	}
	public static Glob Make(RIPicture pic)
	{
		var l = GetFor(pic.Props);
		l.Add(new RIPictureGlob(pic));
		return new ConcatGlob(l);
	}

	RIPicture mPicture;
	object mProps;
}
