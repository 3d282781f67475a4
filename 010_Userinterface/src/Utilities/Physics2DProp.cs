/*
 * Converts a start value, velocity and acceleration given per time unit into per-step amounts.
 * With 60 steps per unit, velocity 120 gives v = 2 and acceleration 3600 gives a = 1.
 */
namespace UserInterface.Utilities
{
  internal class Physics2DProp
  {
    public float start;
    public float velocity;
    public float v;
    public float a;
    public float value;
    public float acceleration;

    public Physics2DProp(float start, float velocity, float acceleration, int stepsPerTimeUnit)
    {
      this.start = this.value = start;
      this.velocity = velocity;
      this.v = (float) ((double) this.velocity / (double) stepsPerTimeUnit);
      // Zero or negative acceleration is stored as 0 in both fields.
      if (acceleration > 0.0)
      {
        this.acceleration = acceleration;
        this.a = (float) ((double) this.acceleration / (double) stepsPerTimeUnit / (double) stepsPerTimeUnit);
      }
      else
        this.a = this.acceleration = 0.0f;
    }
  }
}
