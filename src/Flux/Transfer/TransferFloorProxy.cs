namespace Flux;

/// <summary>Stands for the floor of the transfer cell when it is picked (the cell's setup panel)</summary>
public sealed record TransferFloorProxy(TransferTech Tech);
