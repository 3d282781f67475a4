namespace glitch.collada
{
    // Channel kinds that SChannel.cs imports with using static; the managed side uses no member
    // of them.
    public static class SContinuousChannel { }
    public static class SDiscreteChannel { }
    public static class SJointTransformations { }
}
