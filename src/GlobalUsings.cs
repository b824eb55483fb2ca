// The geometry namespaces that most files use without a using line of their own.
global using Geo;
global using Geo3D;
global using static Flux.MiscExtensions;
global using static Flux.MathExtensions;
// EShape is the older name of the standard shapes (EntityTooling compares a ShapeDesc's Id with EShape.Undef).
global using EShape = Flux.ShapeId;
global using Flux.Composites;
// Bound2d is the nesting views' older name of Bound2.
global using Bound2d = Geo.Bound2;
// ESnapEvent is the nesting views' name of the snap kinds (ESnap).
global using ESnapEvent = Flux.ESnap;
// EDir is the panels' short name of the navigation link's direction.
global using EDir = Flux.GNavigate.EDir;
