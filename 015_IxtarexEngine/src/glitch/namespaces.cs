// The renderer's namespaces that the files name in using directives and that hold none of the
// types the managed side uses.
namespace glitch.assets { }
namespace glitch.common { }
namespace glitch.core { }
namespace glitch.core.App { }
namespace glitch.core.extensions { }
namespace glitch.core.http { }
namespace glitch.core.server { }
namespace glitch.core.server.file { }
namespace glitch.core.util { }
namespace glitch.core.utility { }
namespace glitch.graphics { }
namespace glitch.image { }
namespace glitch.math { }
namespace glitch.scene.matmnt { }
