/*
 * Lists kinds of text input: plain text, numbers or passwords.
 */
namespace AppCore
{
    public enum InputType
    {
        Text,
        Number,
        Password
    }
}
