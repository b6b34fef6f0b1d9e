// Background balls: plain colour, lit from the camera's side
float4x4 proj;
float4x4 view;
float4x4 world;
float4 color;

struct VS_OUTPUT
{
    float4 pos : POSITION;
    float4 col : COLOR0;
};

VS_OUTPUT VS(float3 pos : POSITION, float3 normal : NORMAL)
{
    VS_OUTPUT output;
    output.pos = mul(mul(mul(float4(pos, 1), world), view), proj);
    output.col = color * (0.5 + 0.5 * abs(normalize(mul(normal, (float3x3)world)).z));
    return output;
}

float4 PS(float4 col : COLOR0) : COLOR
{
    return col;
}

technique Ball
{
    pass P0
    {
        VertexShader = compile vs_2_0 VS();
        PixelShader = compile ps_2_0 PS();
    }
}
