/* Stand-in for the native engine (libnativeengine): the native side of the world's settings that a
 * save of the world to a template reads back (World.SaveToTemplate, which LevelTemplateSystem calls
 * when the inventory first reaches it). A setter keeps its value where its getter reads it back. */
#include "stub.h"

/* World.OpaqueSortingMethod, an int-sized enum (MaterialOnly first). */
STUB_PROPERTY(int32_t, World, OpaqueSortingMethod)
