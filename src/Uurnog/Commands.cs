/*
 * Lists button and directional actions for doggy and human players; humans alone have a Backpack
 * directional action and more buttons.
 */
namespace Uurnog {
    public enum DoggyButtonAction {
        Jump,
        Bark,
        Ruff,
        Whine,
    }

    public enum HumanButtonAction {
        Jump,
        PickUp,
        PutDown,
        Throw,
        Use,
        Door,
        WalkSlow,
        Cheat
    }

    public enum DoggyDirectionalAction {
        Move
    }

    public enum HumanDirectionalAction {
        Move,
        Backpack
    }
}
