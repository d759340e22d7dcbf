<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes"/>
  <!-- Diplômes (judokas classés) et attestations de participation (inscrits) : une page chacun -->
  <xsl:param name="type"/>
  <xsl:param name="fond"/>
  <xsl:template match="/export">
    <xsl:choose>
      <xsl:when test="$type = 'ParticipationEpreuve'">
        <xsl:for-each select="judokas/judoka">
          <xsl:if test="position() &gt; 1"><xsl:comment>page</xsl:comment></xsl:if>
          <div><h1>Attestation de participation</h1><h2><xsl:value-of select="@nom"/><xsl:text> </xsl:text><xsl:value-of select="@prenom"/></h2>
            <p><xsl:value-of select="/export/epreuve/@nom"/> - <xsl:value-of select="/export/competition/titre"/></p></div>
        </xsl:for-each>
      </xsl:when>
      <xsl:otherwise>
        <xsl:for-each select="classement/participant">
          <xsl:if test="position() &gt; 1"><xsl:comment>page</xsl:comment></xsl:if>
          <div><h1>Diplôme</h1><h2><xsl:value-of select="@nom"/><xsl:text> </xsl:text><xsl:value-of select="@prenom"/></h2>
            <p>Classé(e) <xsl:value-of select="@classementFinal"/> - <xsl:value-of select="/export/epreuve/@nom"/> - <xsl:value-of select="/export/competition/titre"/></p></div>
        </xsl:for-each>
      </xsl:otherwise>
    </xsl:choose>
  </xsl:template>
</xsl:stylesheet>
