namespace Flux;

/// <summary>How an object is highlighted: normal, selected (hot), faded, flagged...</summary>
public enum EMood { Normal, Hot, Dreamy, ThinHalo, Bad }
