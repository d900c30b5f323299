// Namespaces that `using` lines of the meta and UI files name while no type of theirs is used
// (guide steps: Board, UI; SelectHeroWindow: AttributeAnnotation; PauseUI: Rebellion.CardData).
namespace Board { }
namespace UI { }
namespace AttributeAnnotation { }
namespace Rebellion.CardData { }
