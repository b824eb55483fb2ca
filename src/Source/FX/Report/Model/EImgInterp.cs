namespace Flux;

/// <summary>How a page device scales bitmaps: smoothly, or keeping sharp pixels (codes, pixel art)</summary>
public enum EImgInterp { Smooth, Nearest }
