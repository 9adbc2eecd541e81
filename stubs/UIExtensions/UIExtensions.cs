// Stand-in for the Coffee UI extensions (Coffee.UIExtensions): the game's files import the namespace and call nothing in it.
namespace Coffee.UIExtensions {
  static class Imported { }
}
