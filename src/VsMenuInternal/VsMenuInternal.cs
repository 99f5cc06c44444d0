// Imported by VsAvatarSlot; what it uses from here is held by DrawUtil and the other files.
namespace VsMenuInternal
{
}
