// Namespaces that `using` lines of the map, NPC and statue files name while no type of theirs is
// used (MapSystem: CoreSystem.UI; MapSystem.TablesFogsAndSaves: Rebellion.GameMap, Rebellion.NPC; StatueCmp:
// Rebellion.UIElements; TarotController: Rebellion.BuffSystem).
namespace CoreSystem.UI { }
namespace Rebellion.GameMap { }
namespace Rebellion.NPC { }
namespace Rebellion.UIElements { }
namespace Rebellion.BuffSystem { }
