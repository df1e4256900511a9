/*
 * Kinds of media; a clip of None gets a player but no file opened.
 */
namespace VirtualStudio3.Media3 {
    public enum MediaType3 { None, Image, Video }
}
