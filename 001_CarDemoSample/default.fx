// The world's effect: one technique whose three passes draw the solid geometry, the
// transparent geometry (and the 2D overlay) and the shadows, in the order OnFrameRender uses.
technique Default
{
    pass Solid
    {
        AlphaBlendEnable = false;
        ZWriteEnable = true;
    }
    pass Transparent
    {
        AlphaBlendEnable = true;
        SrcBlend = SrcAlpha;
        DestBlend = InvSrcAlpha;
        ZWriteEnable = false;
    }
    pass Shadow
    {
        AlphaBlendEnable = true;
        SrcBlend = Zero;
        DestBlend = SrcColor;
        ZWriteEnable = false;
    }
}
