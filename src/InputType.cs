/*
 * Names the three input schemes a character can be set to.
 */
namespace Invector.CharacterController;

public enum InputType
{
    Mobile,
    KeyBoard,
    Controler
}
