// The geometry namespaces that most files use without a using line of their own.
global using Geo;
global using Geo3D;
global using static Flux.MiscExtensions;
global using static Flux.MathExtensions;
// EShape is the older name of the standard shapes (EntityTooling compares a ShapeDesc's Id with EShape.Undef).
global using EShape = Flux.ShapeId;
global using Flux.Composites;
