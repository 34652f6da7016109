#version 330
// Placeholder: what lies above 1.0 in the scene.
uniform sampler2D scene;

in vec2 vUV;

out vec4 fragColor;

void main()
{
	fragColor = vec4(max(texture(scene, vUV).rgb - vec3(1.0), vec3(0.0)), 1.0);
}
