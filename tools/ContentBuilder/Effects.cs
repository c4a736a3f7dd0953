/*
 * Builds the game's two compiled effects as byte arrays. Instancing and Bloom each describe their
 * parameters, a constant buffer that maps parameters to byte offsets, shaders given as GLSL text
 * with their samplers and vertex attributes, and techniques that pair a vertex shader with a pixel
 * shader. They then hand everything to write, which serializes the sections in that fixed order
 * and puts a header with a hash of the body in front. The GLSL comes from the string constants
 * above the builders: vertex shaders end with posFixup and bloom pixel shaders start with
 * bloomUniforms. Technique numbers index the shaders array given to write, so reordering that
 * array changes which shaders a technique runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ContentBuilder
{
    /// <summary>
    /// The game's two effects as MGFX (version 10, OpenGL) with GLSL shaders: the instancing
    /// effect of the projectile model, and the bloom post-process.
    /// </summary>
    static class Effects
    {
        // Vertex shaders end by turning the Direct3D-style clip position into OpenGL's, as the
        // runtime expects: posFixup flips Y into render targets and offsets by half a pixel.
        const string posFixup = @"
    gl_Position.y = gl_Position.y * posFixup.y;
    gl_Position.xy += posFixup.zw * gl_Position.ww;
    gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
";

        /// <summary>
        /// Per instance, Color0 holds (colour index, draw flag, padding, alpha) and BlendWeight0-3
        /// the rows of its world matrix. An instance with a negative draw flag is placed outside
        /// the view; the colour index picks one of the game's nine colours, tinted by DiffuseColor.
        /// World (the model's bone), View and Projection are row-major, stored by column.
        /// </summary>
        const string instancingVertex = @"
uniform vec4 vs_uniforms_vec4[13];
uniform vec4 posFixup;
attribute vec4 vs_v0;
attribute vec4 vs_v1;
attribute vec4 vs_v2;
attribute vec4 vs_v3;
attribute vec4 vs_v4;
attribute vec4 vs_v5;
attribute vec4 vs_v6;
varying vec4 vFrontColor;
varying vec3 vNormal;

vec4 transform(vec4 v, int b)
{
    return vec4(dot(v, vs_uniforms_vec4[b]), dot(v, vs_uniforms_vec4[b + 1]),
        dot(v, vs_uniforms_vec4[b + 2]), dot(v, vs_uniforms_vec4[b + 3]));
}

vec4 instance(vec4 v)
{
    return v.x * vs_v3 + v.y * vs_v4 + v.z * vs_v5 + v.w * vs_v6;
}

vec3 palette(float index)
{
    int i = int(index + 0.5);
    if (i == 0) return vec3(0.25, 0.878, 0.816);
    if (i == 1) return vec3(0.596, 0.984, 0.596);
    if (i == 2) return vec3(1.0, 0.0, 0.0);
    if (i == 3) return vec3(0.933, 0.51, 0.933);
    if (i == 4) return vec3(1.0, 0.5, 0.0);
    if (i == 5) return vec3(0.5, 1.0, 0.0);
    if (i == 6 || i == 7) return vec3(0.0, 1.0, 1.0);
    return vec3(1.0, 0.0, 1.0);
}

void main()
{
    vec4 position = instance(transform(vec4(vs_v0.xyz, 1.0), 0));
    gl_Position = transform(transform(position, 4), 8);
    vNormal = instance(transform(vec4(vs_v1.xyz, 0.0), 0)).xyz;
    float alpha = vs_v2.w;
    vFrontColor = vec4(palette(vs_v2.x) * vs_uniforms_vec4[12].xyz * alpha, alpha);
    if (vs_v2.y < 0.0)
    {
        gl_Position = vec4(0.0, 0.0, 2.0, 1.0);
    }
" + posFixup + "}";

        /// <summary>
        /// Outputs the colour from the vertex shader unchanged; that colour already has its RGB
        /// multiplied by alpha.
        /// </summary>
        const string noShadingPixel = @"
varying vec4 vFrontColor;
varying vec3 vNormal;

void main()
{
    gl_FragColor = vFrontColor;
}";

        /// <summary>
        /// Lit per pixel by one white light from the upper left (the game's light position,
        /// -20, 20, -20), over an ambient share.
        /// </summary>
        const string phongPixel = @"
varying vec4 vFrontColor;
varying vec3 vNormal;

void main()
{
    vec3 toLight = normalize(vec3(-1.0, 1.0, -1.0));
    float diffuse = max(dot(normalize(vNormal), toLight), 0.0);
    gl_FragColor = vec4(vFrontColor.rgb * (0.35 + 0.65 * diffuse), vFrontColor.a);
}";

        /// <summary>
        /// The quad's positions come in already in clip space, so only xy is taken and depth is
        /// fixed at 0.5. posFixup is still applied, so the Y flip into render targets holds here as
        /// well.
        /// </summary>
        const string screenVertex = @"
uniform vec4 posFixup;
attribute vec4 vs_v0;
attribute vec4 vs_v1;
varying vec4 vTexCoord0;

void main()
{
    gl_Position = vec4(vs_v0.xy, 0.5, 1.0);
    vTexCoord0 = vs_v1;
" + posFixup + "}";

        // ps_uniforms_vec4[0] = (BloomThreshold, BlurAmount, BloomIntensity, BaseIntensity),
        // ps_uniforms_vec4[1] = (BloomSaturation, BaseSaturation, BlurStep).
        const string bloomUniforms = @"
uniform vec4 ps_uniforms_vec4[2];
uniform sampler2D ps_s0;
varying vec4 vTexCoord0;
";

        /// <summary>
        /// Keeps only the part of each channel above the threshold and stretches it back to 0..1.
        /// With threshold 0.25, a channel of 0.625 gives (0.625 - 0.25) / 0.75 = 0.5, and anything
        /// at or below 0.25 gives 0. Alpha is treated the same way.
        /// </summary>
        const string extractPixel = bloomUniforms + @"
void main()
{
    float threshold = ps_uniforms_vec4[0].x;
    vec4 c = texture2D(ps_s0, vTexCoord0.xy);
    gl_FragColor = clamp((c - threshold) / (1.0 - threshold), 0.0, 1.0);
}";

        /// <summary>
        /// Fifteen taps along BlurStep, weighted by a Gaussian whose deviation is BlurAmount.
        /// </summary>
        const string blurPixel = bloomUniforms + @"
void main()
{
    float sigma = ps_uniforms_vec4[0].y;
    vec2 blurStep = ps_uniforms_vec4[1].zw;
    vec4 sum = vec4(0.0);
    float total = 0.0;
    for (float i = -7.0; i <= 7.0; i += 1.0)
    {
        float weight = exp(-(i * i) / (2.0 * sigma * sigma));
        sum += texture2D(ps_s0, vTexCoord0.xy + blurStep * i) * weight;
        total += weight;
    }
    gl_FragColor = sum / total;
}";

        /// <summary>
        /// The blurred glow (ps_s0) over the scene (ps_s1), each scaled and saturated; the scene
        /// is darkened where the glow is bright so the sum does not burn out.
        /// </summary>
        const string combinePixel = bloomUniforms + @"
uniform sampler2D ps_s1;

vec4 saturate(vec4 color, float saturation)
{
    float grey = dot(color.rgb, vec3(0.3, 0.59, 0.11));
    return mix(vec4(grey), color, saturation);
}

void main()
{
    vec4 bloom = saturate(texture2D(ps_s0, vTexCoord0.xy), ps_uniforms_vec4[1].x) * ps_uniforms_vec4[0].z;
    vec4 base = saturate(texture2D(ps_s1, vTexCoord0.xy), ps_uniforms_vec4[1].y) * ps_uniforms_vec4[0].w;
    base *= (1.0 - clamp(bloom, 0.0, 1.0));
    gl_FragColor = vec4((base + bloom).rgb, 1.0);
}";

        // Vertex element usages, parameter classes and types as the runtime numbers them.
        const byte position = 0, color = 1, textureCoordinate = 2, normal = 3, blendWeight = 7;
        const byte scalar = 0, vector = 1, matrix = 2, objectClass = 3;
        const byte single = 3, texture2D = 7;

        /// <summary>
        /// A float parameter's Values are written after its header with no count of their own, so
        /// their number must equal Rows * Columns (16 for a matrix); a texture has none.
        /// </summary>
        class Parameter
        {
            public byte Class, Type, Rows, Columns;
            public string Name;
            public float[] Values;
        }

        /// <summary>
        /// The empty-array defaults let write read Length from any field a shader leaves unset.
        /// </summary>
        class Shader
        {
            public bool IsVertex;
            public string Glsl;
            /// <summary>
            /// The slot serves as both texture and sampler slot; parameter is the index of the
            /// texture parameter in the parameters array given to write.
            /// </summary>
            public (byte slot, string name, byte parameter)[] Samplers = new (byte, string, byte)[0];
            /// <summary>
            /// Indices into the constantBuffers array given to write, one byte each.
            /// </summary>
            public byte[] ConstantBuffers = new byte[0];
            /// <summary>
            /// The GLSL attribute name, and the vertex element usage and usage index it is fed
            /// from.
            /// </summary>
            public (string name, byte usage, byte index)[] Attributes = new (string, byte, byte)[0];
        }

        /// <summary>
        /// Always a single-precision float parameter; the caller supplies Rows * Columns values.
        /// </summary>
        static Parameter floatParameter(byte parameterClass, string name, byte rows, byte columns, params float[] values)
        {
            return new Parameter { Class = parameterClass, Type = single, Name = name, Rows = rows, Columns = columns, Values = values };
        }

        static Parameter textureParameter(string name)
        {
            return new Parameter { Class = objectClass, Type = texture2D, Name = name, Values = new float[0] };
        }

        /// <summary>
        /// Row by row, the 4x4 identity; the default for World, View and Projection.
        /// </summary>
        static readonly float[] identity = { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };

        public static byte[] Instancing()
        {
            Parameter[] parameters =
            {
                floatParameter(matrix, "World", 4, 4, identity),
                floatParameter(matrix, "View", 4, 4, identity),
                floatParameter(matrix, "Projection", 4, 4, identity),
                floatParameter(vector, "DiffuseColor", 1, 3, 1, 1, 1)
            };
            // 208 bytes is 13 vec4s, matching vs_uniforms_vec4[13]. World sits at 0, View at 64
            // and Projection at 128, which is where transform(..., 0), (..., 4) and (..., 8) read
            // them. DiffuseColor at 192 is vec4 12, read as vs_uniforms_vec4[12].xyz.
            var constantBuffers = new[] { ("vs_uniforms_vec4", (short)208, new (int, ushort)[] { (0, 0), (1, 64), (2, 128), (3, 192) }) };
            Shader[] shaders =
            {
                new Shader
                {
                    // vs_v2 takes Color0, and vs_v3 to vs_v6 take BlendWeight0-3, the four rows of
                    // the instance matrix.
                    IsVertex = true, Glsl = instancingVertex, ConstantBuffers = new byte[] { 0 },
                    Attributes = new[]
                    {
                        ("vs_v0", position, (byte)0), ("vs_v1", normal, (byte)0), ("vs_v2", color, (byte)0),
                        ("vs_v3", blendWeight, (byte)0), ("vs_v4", blendWeight, (byte)1),
                        ("vs_v5", blendWeight, (byte)2), ("vs_v6", blendWeight, (byte)3)
                    }
                },
                new Shader { Glsl = noShadingPixel },
                new Shader { Glsl = phongPixel }
            };
            // Both techniques use vertex shader 0; NoShading uses pixel shader 1 and PhongShading
            // pixel shader 2.
            return write(constantBuffers, shaders, parameters, new[] { ("NoShading", 0, 1), ("PhongShading", 0, 2) });
        }

        public static byte[] Bloom()
        {
            Parameter[] parameters =
            {
                floatParameter(scalar, "BloomThreshold", 1, 1, 0.25f),
                floatParameter(scalar, "BlurAmount", 1, 1, 4f),
                floatParameter(scalar, "BloomIntensity", 1, 1, 1f),
                floatParameter(scalar, "BaseIntensity", 1, 1, 1f),
                floatParameter(scalar, "BloomSaturation", 1, 1, 1f),
                floatParameter(scalar, "BaseSaturation", 1, 1, 1f),
                floatParameter(vector, "BlurStep", 1, 2, 0f, 0f),
                textureParameter("SceneTexture"),
                textureParameter("BaseTexture")
            };
            // 32 bytes is two vec4s, matching ps_uniforms_vec4[2]. Offsets step by 4 bytes, so
            // parameters 0-3 fill vec4 0's xyzw and parameters 4 and 5 fill vec4 1's x and y.
            // BlurStep at 24 lands in vec4 1's zw, where blurPixel reads it.
            var constantBuffers = new[] { ("ps_uniforms_vec4", (short)32,
                new (int, ushort)[] { (0, 0), (1, 4), (2, 8), (3, 12), (4, 16), (5, 20), (6, 24) }) };
            // Slot 0, bound as ps_s0, fed from parameter 7, SceneTexture; combinePixel binds ps_s1
            // to parameter 8, BaseTexture.
            var scene = new[] { ((byte)0, "ps_s0", (byte)7) };
            Shader[] shaders =
            {
                new Shader
                {
                    // The screen vertex shader reads no constant buffer, only posFixup, so it
                    // lists none.
                    IsVertex = true, Glsl = screenVertex,
                    Attributes = new[] { ("vs_v0", position, (byte)0), ("vs_v1", textureCoordinate, (byte)0) }
                },
                new Shader { Glsl = extractPixel, Samplers = scene, ConstantBuffers = new byte[] { 0 } },
                new Shader { Glsl = blurPixel, Samplers = scene, ConstantBuffers = new byte[] { 0 } },
                new Shader
                {
                    Glsl = combinePixel, ConstantBuffers = new byte[] { 0 },
                    Samplers = new[] { ((byte)0, "ps_s0", (byte)7), ((byte)1, "ps_s1", (byte)8) }
                }
            };
            // Each technique pairs vertex shader 0 with pixel shader 1, 2 or 3, in the order of
            // the shaders array.
            return write(constantBuffers, shaders, parameters,
                new[] { ("BloomExtract", 0, 1), ("GaussianBlur", 0, 2), ("BloomCombine", 0, 3) });
        }

        /// <summary>
        /// Returns the header followed by the body, and the header's hash covers the body only.
        /// </summary>
        static byte[] write((string name, short size, (int parameter, ushort offset)[] members)[] constantBuffers,
            Shader[] shaders, Parameter[] parameters, (string name, int vertexShader, int pixelShader)[] techniques)
        {
            MemoryStream stream = new MemoryStream();
            // Strings written through this writer take a 7-bit length prefix and ASCII bytes;
            // numbers are little-endian.
            BinaryWriter w = new BinaryWriter(stream, Encoding.ASCII);

            // Each of the four sections starts with its entry count as a 4-byte int.
            w.Write(constantBuffers.Length);
            foreach (var buffer in constantBuffers)
            {
                w.Write(buffer.name);
                w.Write(buffer.size);
                w.Write(buffer.members.Length);
                foreach (var member in buffer.members)
                {
                    w.Write(member.parameter);
                    w.Write(member.offset);
                }
            }

            w.Write(shaders.Length);
            foreach (Shader shader in shaders)
            {
                // The GLSL source is written as a 4-byte length and raw bytes, not as a prefixed
                // string.
                byte[] glsl = Encoding.ASCII.GetBytes(shader.Glsl);
                w.Write(shader.IsVertex);
                w.Write(glsl.Length);
                w.Write(glsl);
                // Sampler, constant-buffer and attribute counts are single bytes, so each list
                // holds at most 255 entries.
                w.Write((byte)shader.Samplers.Length);
                foreach (var sampler in shader.Samplers)
                {
                    w.Write((byte)0);           // Sampler2D
                    w.Write(sampler.slot);      // texture slot
                    w.Write(sampler.slot);      // sampler slot
                    w.Write(false);             // no sampler state of its own
                    w.Write(sampler.name);
                    w.Write(sampler.parameter);
                }
                w.Write((byte)shader.ConstantBuffers.Length);
                // Writes every buffer index as one byte, right after the count.
                w.Write(shader.ConstantBuffers);
                w.Write((byte)shader.Attributes.Length);
                foreach (var attribute in shader.Attributes)
                {
                    w.Write(attribute.name);
                    w.Write(attribute.usage);
                    w.Write(attribute.index);
                    w.Write((short)0);          // looked up by name after linking
                }
            }

            w.Write(parameters.Length);
            foreach (Parameter parameter in parameters)
            {
                w.Write(parameter.Class);
                w.Write(parameter.Type);
                w.Write(parameter.Name);
                w.Write("");                    // semantic
                w.Write(0);                     // annotations
                w.Write(parameter.Rows);
                w.Write(parameter.Columns);
                w.Write(0);                     // array elements
                w.Write(0);                     // struct members
                // No count precedes these; the number of values follows from Rows and Columns.
                foreach (float value in parameter.Values)
                {
                    w.Write(value);
                }
            }

            w.Write(techniques.Length);
            foreach (var technique in techniques)
            {
                w.Write(technique.name);
                w.Write(0);                     // annotations
                w.Write(1);                     // one pass
                w.Write("P0");
                w.Write(0);
                // Both numbers index the shaders array, in the order it was written above.
                w.Write(technique.vertexShader);
                w.Write(technique.pixelShader);
                w.Write(false);                 // no blend, depth-stencil or rasterizer state
                w.Write(false);
                w.Write(false);
            }
            // The body ends with the same four letters that open the header.
            w.Write(Encoding.ASCII.GetBytes("MGFX"));
            w.Flush();

            // The hash needs the finished body, so the header is written into a second stream and
            // the body is copied in after it.
            byte[] body = stream.ToArray();
            MemoryStream result = new MemoryStream();
            BinaryWriter header = new BinaryWriter(result);
            header.Write(Encoding.ASCII.GetBytes("MGFX"));
            // Format version 10, followed by the platform byte.
            header.Write((byte)10);
            header.Write((byte)0);              // OpenGL
            // Starts at 17, and for each byte multiplies by 31 and adds the byte, wrapping in int
            // arithmetic. For the bytes 1, 2: 17 * 31 + 1 = 528, then 528 * 31 + 2 = 16370,
            // written as a 4-byte int.
            header.Write(body.Aggregate(17, (hash, b) => hash * 31 + b));
            header.Write(body);
            return result.ToArray();
        }
    }
}
