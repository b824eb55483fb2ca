/*
 * Declares four empty classes that have no members.
 */
namespace Flux;

class WristSimControl
{
}

class WristSimContext
{
}

class WristSimRun
{
}

class WristSimSubRun
{
}
