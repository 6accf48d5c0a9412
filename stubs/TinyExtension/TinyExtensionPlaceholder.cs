// Stand-in for TinyExtension (TinyExtension): only a placeholder.
// JalraRia/UI/GuiEnterCompetition.cs imports this namespace but uses none of its members; a C#
// namespace can't exist without a type, so this one holds it.
namespace TinyExtension
{
    public static class TinyExtensionPlaceholder { }
}
